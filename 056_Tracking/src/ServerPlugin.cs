/*
 * Acts as the host entry point. Initialize stores the host's app info, hooks LogError as the
 * message callback, creates and stores the ErrorTrackerServer logger, and then registers
 * TrackerAnalystPlugin as an analyst.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis;

[Guid("72C46AA5-D44C-44D6-9FCF-45AB8F568274")]
public class ServerPlugin : IPlugin
{
	public Guid Id
	{
		// This value must match the Guid attribute on the class.
		get { return new Guid("72C46AA5-D44C-44D6-9FCF-45AB8F568274"); }
	}

	public string Vendor
	{
		get { return "Northwind Video"; }
	}

	public string Name
	{
		get { return Localization.Strings.Tracker.Plugins.TrackerPluginName + ".Server"; }
	}

	/// <summary>
	/// Initialize
	/// </summary>
	/// <param name="host">Host</param>
	public void Initialize(IPluginHost host)
	{
		AppInfoHolder._TQ05TvsbfiWctzh4j3VLBeBpuH3A = host.GetAppInfo();
		_Gk7alkkI8r1T44y0RKj7TKyq8re._tlAaXJ1MdItdMKMP36HL89xGrFh(LogError);
		IMcLogMgr logMgr = host.GetLogManager();
		logMgr.CreateLogger("ErrorTrackerServer");
		LogHolder._0HBIxTsH1qxJKi7cnBf8OebFKrE = logMgr.GetLogger("ErrorTrackerServer");
		host.RegisterAnalyst(typeof(TrackerAnalystPlugin));
	}

	/// <summary>
	/// Writes through the stored logger, so it depends on Initialize having set that logger.
	/// </summary>
	private void LogError(string mess)
	{
		LogHolder._0HBIxTsH1qxJKi7cnBf8OebFKrE.LogError(mess);
	}
}
