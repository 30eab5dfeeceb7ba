/*
 * Turns the camera's polled value for the Motion_Detection key into motion and no-motion
 * notifications that carry the camera's detection zones. OpenStream reads the zones once over
 * HTTP, writes a whole-frame zone to the camera when none come back, and then starts a worker
 * thread that rereads them every minute. The zones are kept as MotionZone3 values scaled to
 * fractions of the frame. The shared list and its lock object are created in OpenStream, so
 * OpenStream must run before any event value is handled, and ClearSources stops the worker.
 */
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Data;
using Basic.Deprecated;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

/// <summary>
/// Represents a motion detection area
/// </summary>
public class MotionZone3
{
	/// <summary>
	/// When built by BuildRect, these hold frame fractions rather than pixels, e.g. 1 means the
	/// full extent.
	/// </summary>
	public readonly double X;
	public readonly double Y;
	public readonly double Width;
	public readonly double Height;

	/// <summary>
	/// Takes corner coordinates and stores origin plus size, so (0, 0, 1, 1) gives X 0, Y 0, Width
	/// 1, Height 1.
	/// </summary>
	public MotionZone3(double left, double top, double right, double bottom)
	{
		X = left;
		Y = top;
		Width = right - left;
		Height = bottom - top;
	}

	public readonly static double LeftLim = 0;
	public readonly static double TopLim = 0;
	public readonly static double ReferenceWidth = 720;
	public readonly static double ReferenceHeight = 480;
}

/// <summary>
/// Provides a motion detection on IP cameras
/// </summary>
public class MotionDetectionMonitor : CameraEventMonitor
{
	private const string AXIS_MD = "Motion_Detection";
	private const int THREAD_INTERVAL_MS = 60000;

	/// <summary>
	/// Shared between event handling and the refresh thread; every access goes through
	/// _cachedMotionRectsLock.
	/// </summary>
	List<MotionZone3> _cachedMotionRects;
	object _cachedMotionRectsLock;
	/// <summary>
	/// Volatile so the worker thread sees the flag that ClearSources sets from another thread.
	/// </summary>
	volatile bool _exitRequired;
	WorkerThread _thread;

	public MotionDetectionMonitor(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override bool OpenStream(CancellationToken cancelToken)
	{
		if (!base.OpenStream(cancelToken))
		{
			return false;
		}

		_cachedMotionRectsLock = new object();

		lock (_cachedMotionRectsLock)
		{
			_cachedMotionRects = new List<MotionZone3>();
		}

		GetMotionDetectionAreas(cancelToken);

		// If the read failed or found no zones, a full-frame zone is pushed;
		// SetMotionDetectionArea adds to the list without locking, relying on this lock.
		lock (_cachedMotionRectsLock)
		{
			if (_cachedMotionRects.Count == 0)
			{
				SetMotionDetectionArea();
			}
		}


		_exitRequired = false;
		_thread = WorkerThread.Start(UpdateMotionAreasThreadProc);

		return true;
	}

	protected override void ClearSources()
	{
		try
		{
			_exitRequired = true;
			// Setting the flag first lets the loop end at its next check even if the token is not
			// cancelled.
			_thread?.Stop();
		}
		catch (ThreadAbortException)
		{
		}
		catch (ThreadInterruptedException)
		{
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex, "F498720B-4BA9-49A8-A91E-0C1C536482A5");
		}
	}

	protected override string EventKey => AXIS_MD;

	protected override void HandleEventValue(string value)
	{
		ParseMD(value);
	}

	void ParseMD(string mdStr)
	{
		if (int.TryParse(mdStr, out var mdVal))
		{
			if (mdVal == 0)
			{
				OnNoMotionDetected();
			}
			else
			{
				// The copy is made under the lock so a refresh on the worker thread cannot change
				// the list during enumeration; an empty cache yields an empty array.
				lock (_cachedMotionRectsLock)
				{
					var rects = new List<Rect>();

					foreach (var rect in _cachedMotionRects)
					{
						rects.Add(new Rect(rect.X, rect.Y, rect.Width, rect.Height));
					}

					OnMotionDetected(rects.ToArray());
				}
			}
		}
		else
		{
			Logger.Log("689FEA5A-DD04-4F63-914D-4A939479167A");
		}
	}

	void UpdateMotionAreasThreadProc(ThreadContext thParams)
	{
		try
		{
			var cancelToken = thParams.Token;
			while (!cancelToken.IsCancellationRequested && !_exitRequired)
			{
				// The wait comes first, so the first refresh runs one minute after OpenStream's
				// own read.
				ThreadHelper.Wait(THREAD_INTERVAL_MS);
				GetMotionDetectionAreas(cancelToken);
			}
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex, @"Error while updating motion detection areas");
		}
	}

	void SetMotionDetectionArea()
	{
		try
		{
			// With these values BuildRect-style scaling gives NormalizeX(480) = 1 and
			// NormalizeY(720) = 1, matching the (0, 0, 1, 1) zone cached below.
			var url = string.Format("http://{0}:{1}{2}", ipAddress, port, @"/cgi-bin/Camera_Alarm.cgi?motion_2_tag=set&Rect1_top=0&Rect1_left=0&Rect1_right=480&Rect1_bottom=720");
			HttpDeviceHelper.GetTextWithOptions(credentials, url);
			// Reached only if the request did not throw; otherwise the cache stays empty.
			_cachedMotionRects.Add(new MotionZone3(0, 0, 1, 1));
		}
		catch (ThreadAbortException)
		{
		}
		catch (ThreadInterruptedException)
		{
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex, "267103E5-C895-49E2-BF93-0FA3F86C31E5");
		}
	}

	void GetMotionDetectionAreas(CancellationToken ct)
	{
		try
		{
			var url = string.Format("http://{0}:{1}{2}", ipAddress, port, @"/cgi-bin/Camera_Alarm.cgi?motion_2_tag=get");
			var data = HttpDeviceHelper.GetKeyValues(credentials, url);


			// The cache is cleared only after the request succeeds, so a failed request keeps the
			// previous zones.
			lock (_cachedMotionRectsLock)
			{
				_cachedMotionRects.Clear();
			}

			var index = 1;

			// Zones are numbered Rect1, Rect2 and so on; the scan stops at the first index without
			// a top key.
			while (!ct.IsCancellationRequested)
			{
				var paramPrefix = $"Rect{index}_";
				
				if (!data.ContainsKey($"{paramPrefix}top"))
				{
					break;
				}

				// A missing left, right or bottom key throws here, which the catch below logs,
				// ending the scan with the zones added so far.
				var rect = BuildRect(data[$"{paramPrefix}left"], data[$"{paramPrefix}top"], data[$"{paramPrefix}right"], data[$"{paramPrefix}bottom"]);
				
				if (rect != null)
				{
					lock (_cachedMotionRectsLock)
					{
						_cachedMotionRects.Add(rect);
					}
				}

				index++;
			}
		}
		catch (ThreadAbortException)
		{
		}
		catch (ThreadInterruptedException)
		{
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex, "3FBDCAD1-BD07-42B4-9A7F-FB8888361CFF");
		}
	}

	MotionZone3 BuildRect(string left, string top, string right, string bottom)
	{
		try
		{
			if (!int.TryParse(left, out var intLeft) || !int.TryParse(top, out var intTop) || !int.TryParse(right, out var intRight) ||
				!int.TryParse(bottom, out var intBottom))
			{
				Logger.Log("Ошибка при парсинге координат зоны детекции");

				return null;
			}

			// A non-positive sum, such as an all-zero rectangle, is treated as an unused zone and
			// skipped.
			var sum = intLeft + intRight + intTop + intBottom;

			if (sum <= 0)
			{
				return null;
			}

			var rect = new MotionZone3(NormalizeX(intLeft), NormalizeY(intTop), NormalizeX(intRight), NormalizeY(intBottom));

			return rect;
		}
		catch (ThreadAbortException)
		{
			return null;
		}
		catch (ThreadInterruptedException)
		{
			return null;
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex, "6A3107C7-2FCB-4299-B27D-21922E5A42D3");
			
			return null;
		}
	}

	public static double NormalizeX(int value)
	{
		return value / MotionZone3.ReferenceHeight;
	}

	public static double NormalizeY(int value)
	{
		return value / MotionZone3.ReferenceWidth;
	}
}
