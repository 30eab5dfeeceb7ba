/*
 * Tracks motion on a camera with up to three detection regions read over HTTP, turning event bit
 * masks into rectangles for callbacks. Start reads the camera's regions and, if none are enabled,
 * enables region 1 over the full 320x240 area and records it locally. ProcessMotionData maps bits
 * 0 to 2 of EventTypes to regions 1 to 3, sends the matching rectangles to onMotion, and calls
 * onMotionEnd when motion stops. The region dictionary is shared with RefreshRegions, which
 * ProcessMotionData also queues on the thread pool when the 60000 ms interval has passed, so reads
 * and writes of it take a lock.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Threading;

public class MotionDetector3
{
	private bool motionActive;
	private int? lastRefreshTime;
	Dictionary<int, MotionRegion3> regions;
	/// <summary>
	/// Set by RefreshRegions and read by Start to detect a failed initial read.
	/// </summary>
	bool refreshFailed;
	NetworkCredential Credentials2;
	string host;
	int port;
	Action<Rect[]> onMotion;
	Action onMotionEnd;
	
	/// <summary>
	/// Переводит из пропорций 320х240 в проценты.
	/// </summary>
	private double ToRelativeX(double value)
	{
		// The result is a fraction of the reference size, for example 160 gives 0.5.
		return value / MotionRegion3.ReferenceWidth;
	}
	
	/// <summary>
	/// Переводит из пропорций 320х240 в проценты.
	/// </summary>
	private double ToRelativeY(double value)
	{
		return value / MotionRegion3.ReferenceHeight;
	}
	
	public MotionDetector3(NetworkCredential credentials, string host, int port, Action<Rect[]> onMotion, Action onMotionEnd)
	{
		Credentials2 = credentials;
		this.host = host;
		this.port = port;
		lastRefreshTime = new int?(0);
		motionActive = false;
		regions = new Dictionary<int, MotionRegion3>();
		this.onMotion = onMotion;
		this.onMotionEnd = onMotionEnd;
	}
	
	public void ProcessMotionData(MotionData aEventTypes)
	{
		var rectangles = new List<Rect>();
		lock (regions)
		{
			// For example, EventTypes 5 (binary 101) gives 1, 0, 1, so regions 1 and 3 are
			// reported if they exist.
			var detectIndexes = new int?[3];
			detectIndexes[0] = (aEventTypes.EventTypes & 1);
			detectIndexes[1] = (aEventTypes.EventTypes & 2) >> 1;
			detectIndexes[2] = (aEventTypes.EventTypes & 4) >> 2;
			for (var i = 0; i < detectIndexes.Length; i++)
			{
				// A set bit for a region that is not in the dictionary is ignored.
				if (regions.ContainsKey(i + 1) && detectIndexes[i] != 0)
				{
					rectangles.Add(
						new Rect(
							regions[i + 1].Left,
							regions[i + 1].Top,
							regions[i + 1].Width,
							regions[i + 1].Height));
				}
			}
		}
		// motionActive makes onMotionEnd fire only on the change from motion to no motion, not on
		// every empty event.
		if (rectangles.Count > 0)
		{
			motionActive = true;
			var array = new Rect[rectangles.Count];
			rectangles.CopyTo(array);
			onMotion(array);
		}
		else if (motionActive)
		{
			motionActive = false;
			onMotionEnd();
		}
		// The refresh runs on a pool thread, so the caller does not wait for the HTTP request.
		if (IntervalTimer.HasTimedOut(ref lastRefreshTime, 60000.0, false))
			ThreadPool.QueueUserWorkItem(new WaitCallback(RefreshRegions));
	}
	
	public bool Start()
	{
		try
		{
			// Runs synchronously; RefreshRegions catches its own errors and reports them only
			// through refreshFailed.
			RefreshRegions(null);
			// A failed read leaves the camera's regions as they are instead of replacing them.
			if (refreshFailed)
				return false;
			// An empty set means the camera reported no enabled region.
			if (regions.Count == 0)
			{
				// The query enables region 1 from 0,0 to 320,240 and disables regions 2 and 3.
				var requestUriStr_Enable = String.Format("http://{0}:{1}{2}", host, port, @"/SetMotionDetect.cgi?level_sen1=5&md3_ena=0&md2_ena=0&md1_lrc=240&md1_lrr=320&md1_ulc=0&md1_ulr=0&md1_ena=1&md_enable=1");
				CameraHttpClient3.SendRequest(Credentials2, requestUriStr_Enable);
				// The local copy spans 0 to 1 on both axes, matching the full-frame region sent to
				// the camera.
				lock (regions)
					regions.Add(1, new MotionRegion3(
						0, 0,
						ToRelativeX(MotionRegion3.ReferenceWidth),
						ToRelativeY(MotionRegion3.ReferenceHeight)
					));
			}
			return true;
		}
		catch (Exception ex)
		{
			Logger.WriteExceptionInfo(ex, String.Format("http://{0}:{1}{2}", host, port, @"/SetMotionDetect.cgi?level_sen1=5&md3_ena=0&md2_ena=0&md1_lrc=240&md1_lrr=320&md1_ulc=0&md1_ulr=0&md1_ena=1&md_enable=1"));
			return false;
		}
	}
	
	private void RefreshRegions(object state)
	{
		try
		{
			var requestUriStr = String.Format("http://{0}:{1}{2}", host, port, @"/GetMotionDetect.cgi");
			var html = CameraHttpClient3.SendRequest(Credentials2, requestUriStr);
			// Lines may be separated by "<br>" or a newline; the loop stops before the last
			// element, so the text after the final separator is not parsed.
			html = html.Replace("<br>", "\n");
			var responce = html.Split('\n');
			var parsedData = new Dictionary<string, string>(responce.Length - 1);
			for (int i = 0; i < responce.Length - 1; i++)
			{
				var parts = responce[i].Split('=');
				// A line without '=' or a repeated key throws here, which sets refreshFailed and
				// leaves the regions unchanged.
				parsedData.Add(parts[0], parts[1]);
			}
			lock (regions)
			{
				// Regions are cleared only after parsing succeeded; a missing md key during the
				// rebuild throws and keeps the old set.
				var newZones = new Dictionary<int, MotionRegion3>();
				for (int i = 1; i < 1 + 3; i++)
				{
					if (parsedData[@"md" + i + "_ena"] == "1")
					{
						// ulr is read as X and ulc as Y; for example ulr 80, ulc 60, lrr 240, lrc
						// 180 give a region from 0.25,0.25 to 0.75,0.75 with Width and Height 0.5.
						newZones.Add(i, new MotionRegion3(
							ToRelativeX(Double.Parse(parsedData[@"md" + i + "_ulr"])),
							ToRelativeY(Double.Parse(parsedData[@"md" + i + "_ulc"])),
							ToRelativeX(Double.Parse(parsedData[@"md" + i + "_lrr"])),
							ToRelativeY(Double.Parse(parsedData[@"md" + i + "_lrc"]))
						));
					}
				}
				// Clearing and refilling happen under the same lock, so ProcessMotionData never
				// sees a half-built set.
				regions.Clear();
				foreach (var zone in newZones)
				{
					regions.Add(zone.Key, zone.Value);
				}
			}
			refreshFailed = false;
		}
		catch (Exception ex)
		{
			refreshFailed = true;
			Logger.WriteExceptionInfo(ex, String.Format("http://{0}:{1}{2}", host, port, @"/GetMotionDetect.cgi"));
		}
	}
}
