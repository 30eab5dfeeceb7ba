using System;
using System.Collections.Generic;

/// <summary>
/// A named status log (the archive worker's "Status_Archive"): the text a status key reports is written to the log when it
/// differs from the key's last text, when the interval has passed since the key was last written, or at once when forced
/// (the archive's final stop message).
/// </summary>
public class ArchiveStatusReporter
{
	private readonly string _name;
	private readonly int _intervalMs;
	private readonly Dictionary<string, KeyValuePair<string, int>> _lastReports = new Dictionary<string, KeyValuePair<string, int>>();

	/// <param name="isDebugOnly">Taken as the callers pass it (false everywhere); nothing shows what it changes.</param>
	public ArchiveStatusReporter(string name, int intervalMs, bool isDebugOnly)
	{
		_name = name;
		_intervalMs = intervalMs;
	}

	/// <summary>Starts the reporting afresh: each key's next text is written at once.</summary>
	public void Start()
	{
		lock (_lastReports)
			_lastReports.Clear();
	}

	public void ReportStatus(string key, string text, bool force)
	{
		int now = Environment.TickCount;
		lock (_lastReports)
		{
			KeyValuePair<string, int> last;
			if (!force && _lastReports.TryGetValue(key, out last) && last.Key == text && unchecked(now - last.Value) < _intervalMs)
				return;
			_lastReports[key] = new KeyValuePair<string, int>(text, now);
		}
		LoggerFactory.LogDebug(_name + ": " + key + ": " + text);
	}
}
