/*
 * Polls an HTTP event page and turns changes in its table rows into input-signal events. The
 * constructor builds the page URL from the connection address. Playback then takes one baseline
 * snapshot, and on each pass it parses a fresh snapshot into a second dictionary and compares the
 * two by row name. Both dictionaries live as long as the stream and are emptied by ClearSources,
 * while OpenStream only reports success.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

/// <summary>
/// Title holds the state text parsed from a row, not the row's name. Status is a 0/1 level that is
/// flipped on each detected change.
/// </summary>
public class EventState
{
	public string Title;
	public int Status;

	public EventState(string name, int state)
	{
		Title = name;
		Status = state;
	}
}

public class EventViewerStream : FrameProviderBase3
{
	private Dictionary<string, EventState> _curNetworkEvent;
	private Dictionary<string, EventState> _lastNetworkEvent;

	public EventViewerStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
		// When the address has no port, 80 is used. A non-numeric port makes Int32.Parse throw.
		port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
		Path2 = "/cgi-bin/event/event_viewer.cgi?trigger=1";
		ContentBase = String.Format("http://{0}:{1}{2}", host, port, Path2);
		_curNetworkEvent = new Dictionary<string, EventState>();
		_lastNetworkEvent = new Dictionary<string, EventState>();
	}

	#region FrameProviderBase3 override

	protected override bool OpenStream(CancellationToken ct)
	{
		return true;
	}

	protected override void ClearSources()
	{
		_curNetworkEvent.Clear();
		_lastNetworkEvent.Clear();
	}

	protected override void PlaybackLoop(CancellationToken ct)
	{
		// The baseline is read only once; after that, only _lastNetworkEvent is refilled on each
		// pass.
		FillNetworkEvent(_curNetworkEvent);
		while(!ct.IsCancellationRequested)
		{
			FillNetworkEvent(_lastNetworkEvent);
			CompareEventData();
			ThreadHelper.Wait(2000);
		}
	}

	private void FillNetworkEvent(Dictionary<string, EventState> neDiction)
	{
		var fileEvent = CameraHttpClient3.GetLines(Credentials2, ContentBase);
		LastEvent(fileEvent, neDiction);
	}

	/// <summary>
	/// The rows after the exact "Image" header line, up to "&lt;/table&gt;", are parsed. If the
	/// header is missing, g stays -1 and nothing is parsed.
	/// </summary>
	private void LastEvent(String[] text, Dictionary<string, EventState> neDiction)
	{
		var analog = "<td bgcolor=\"#EEEFEF\" class=\"style2\"><span class=\"content_title\">Image</span></td></tr>";
		var endstr = "</table>";
		String state = "";
		String name = "";
		int g = -1;
		for (int i = 0; i < text.Length; i++)
		{
			if (text[i] == analog)
			{
				g = i + 1;
				break;
			}
		}
		if (g < 0)
		{
			return;
		}
		_lastNetworkEvent.Clear();
		var f = 0;
		// Rows are read up to the exact "</table>" line. The page must contain that line after the
		// header, or the index runs past the array and throws.
		while (text[g + f] != endstr)
		{
			// Splitting on "class" puts the name in piece 6 and the state in piece 2. Rows with
			// fewer than seven pieces are skipped.
			var txt = text[g + f].Split(new[] { "class" }, StringSplitOptions.None);
			f++;
			if (txt.Length > 6)
			{
				name = StringHelper.GetFieldValue(txt[6], "content", new[] { '>' }, new[] { '<' });
				state = StringHelper.GetFieldValue(txt[2], "content", new[] { '>' }, new[] { '<' });
				// For a repeated name the first row wins, and every new entry starts with Status
				// 1.
				if (!neDiction.ContainsKey(name))
				{
					neDiction.Add(name, new EventState(state, 1));
				}
			}
		}
	}

	private void CompareEventData()
	{
		foreach(string ci in _curNetworkEvent.Keys)
		{
			// Baseline keys absent from the new snapshot are skipped.
			if (!_lastNetworkEvent.ContainsKey(ci))
			{
				continue;
			}
			if(_curNetworkEvent[ci].Title != _lastNetworkEvent[ci].Title)
			{
				_curNetworkEvent[ci].Title = _lastNetworkEvent[ci].Title;
				_curNetworkEvent[ci].Status = InvertState(_curNetworkEvent[ci].Status);
				// Row names are parsed as channel numbers, so a non-numeric name throws here. The
				// event carries the level from before the flip. For example, a change seen at
				// Status 1 stores 0 and reports 1.
				OnInputSignalLevelChanged(Int32.Parse(ci), InvertState(_curNetworkEvent[ci].Status)); 
			}
		}
	}

	private int InvertState(int er)
	{
		if (er == 0)
		{
			return 1;
		}
		return 0;
	}

	#endregion
}
