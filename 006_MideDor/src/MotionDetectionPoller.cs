/*
 * Turns motion flags carried by stream segments into rectangles of the camera's motion zones,
 * which it fetches from the camera over HTTP. EnableMotionDetection reads the zones once and, when
 * the camera reports none, enables a single zone covering the whole frame. NotifyMotion maps each
 * segment's flags to the stored zones and raises the motion or motion-end callback. At most every
 * 60 seconds it also queues RefreshZones on the thread pool. The zone dictionary is shared between
 * those threads and is locked on itself while zones are read or replaced.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Windows;

public class MotionDetectionPoller
{
	/// <summary>
	/// True between a segment with motion and the next one without it, so the end callback fires
	/// once per motion episode rather than on every quiet segment.
	/// </summary>
	private bool _motionActive;

	private int? _lastRefreshTime;

	private Dictionary<int, NormalizedRect> _zones;

	private bool _refreshFailed;

	private NetworkCredential CameraCredentials;

	private string Host;

	private int Port;

	private Action<Rect[]> _onMotion;

	private Action _onMotionEnd;

	private double NormalizeX(double b)
	{
		return b / (double)NormalizedRect.ReferenceWidth;
	}

	private double NormalizeY(double b)
	{
		return b / (double)NormalizedRect.ReferenceHeight;
	}

	public MotionDetectionPoller(NetworkCredential b, string c, int e, Action<Rect[]> f, Action m)
	{
		this.CameraCredentials = b;
		this.Host = c;
		this.Port = e;
		this._lastRefreshTime = new int?(0);
		this._motionActive = false;
		this._zones = new Dictionary<int, NormalizedRect>();
		this._onMotion = f;
		this._onMotionEnd = m;
	}

	public void NotifyMotion(ChunkSegment b)
	{
		List<Rect> rects = new List<Rect>();
		lock (this._zones)
		{
			// Bits 0 to 2 select zones 1 to 3 and higher bits are ignored: MotionFlags 5 (binary
			// 101) gives {1, 0, 1}, so zones 1 and 3 are reported if the camera has them enabled.
			int[] changed = new int[] { b.MotionFlags & 1, (b.MotionFlags & 2) >> 1, (b.MotionFlags & 4) >> 2 };
			for (int i = 0; i < (int)changed.Length; i++)
			{
				if (this._zones.ContainsKey(i + 1) && changed[i] != 0)
				{
					rects.Add(new Rect((double)this._zones[i + 1].Left, (double)this._zones[i + 1].Top, (double)this._zones[i + 1].Width, (double)this._zones[i + 1].Height));
				}
			}
		}
		if (rects.Count <= 0)
		{
			if (this._motionActive)
			{
				this._motionActive = false;
				this._onMotionEnd();
			}
		}
		else
		{
			// The motion callback runs for every segment that has motion, not only the first one
			// of an episode.
			this._motionActive = true;
			Rect[] rectArray = new Rect[rects.Count];
			rects.CopyTo(rectArray);
			this._onMotion(rectArray);
		}
		if (TimeoutHelper.HasElapsed(ref this._lastRefreshTime, 60000, false))
		{
			// The refresh runs asynchronously, so this and later segments keep using the old zones
			// until it swaps them.
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.RefreshZones));
		}
	}

	public bool EnableMotionDetection()
	{
		bool flag;
		try
		{
			// RefreshZones logs its own failures instead of throwing and reports them through
			// _refreshFailed, so the camera's zones are not replaced after a failed read.
			this.RefreshZones(null);
			if (this._refreshFailed)
			{
				return false;
			}
			if (this._zones.Count == 0)
			{
				string url = string.Format("http://{0}:{1}{2}", this.Host, this.Port, "/SetMotionDetect.cgi?level_sen1=5&md3_ena=0&md2_ena=0&md1_lrc=240&md1_lrr=320&md1_ulc=0&md1_ulr=0&md1_ena=1&md_enable=1");
				HttpHelper3.GetString(this.CameraCredentials, url);
				lock (this._zones)
				{
					// NormalizeX(ReferenceWidth) and NormalizeY(ReferenceHeight) are both 1.0, so
					// this stored zone spans the whole normalized frame.
					this._zones.Add(1, new NormalizedRect(0d, 0d, this.NormalizeX(NormalizedRect.ReferenceWidth), this.NormalizeY(NormalizedRect.ReferenceHeight)));
				}
			}
			flag = true;
		}
		catch (Exception exception)
		{
			Logger.Error(exception, string.Format("http://{0}:{1}{2}", this.Host, this.Port, "/SetMotionDetect.cgi?level_sen1=5&md3_ena=0&md2_ena=0&md1_lrc=240&md1_lrr=320&md1_ulc=0&md1_ulr=0&md1_ena=1&md_enable=1"));
			return false;
		}
		return flag;
	}

	private void RefreshZones(object b)
	{
		try
		{
			string str = HttpHelper3.GetString(this.CameraCredentials, string.Format("http://{0}:{1}{2}", this.Host, this.Port, "/GetMotionDetect.cgi")).Replace("<br>", "\n");
			string[] rows = str.Split(new char[] { '\n' });
			// The last element of the split is not read: a reply "a=1<br>b=2<br>" splits into
			// "a=1", "b=2" and "", and only the first two enter the dictionary. A row without '='
			// or a repeated key throws and marks the refresh as failed.
			Dictionary<string, string> dict = new Dictionary<string, string>((int)rows.Length - 1);
			for (int i = 0; i < (int)rows.Length - 1; i++)
			{
				string[] values = rows[i].Split(new char[] { '=' });
				dict.Add(values[0], values[1]);
			}
			lock (this._zones)
			{
				var newZones = new Dictionary<int, NormalizedRect>();
				// Only zones 1 to 3 are read, matching the three flag bits. A missing key throws
				// before Clear, which keeps the old zones until the next refresh.
				for (int i = 1; i < 4; i++)
				{
					if (dict["md" + i.ToString() + "_ena"] == "1")
					{
						newZones.Add(i, new NormalizedRect(this.NormalizeX(double.Parse(dict["md" + i.ToString() + "_ulr"])), this.NormalizeY(double.Parse(dict["md" + i.ToString() + "_ulc"])), this.NormalizeX(double.Parse(dict["md" + i.ToString() + "_lrr"])), this.NormalizeY(double.Parse(dict["md" + i.ToString() + "_lrc"]))));
					}
				}
				this._zones.Clear();
				foreach (var zone in newZones)
				{
					this._zones.Add(zone.Key, zone.Value);
				}
			}
			this._refreshFailed = false;
		}
		catch (Exception exception)
		{
			this._refreshFailed = true;
			Logger.Error(exception, string.Format("http://{0}:{1}{2}", this.Host, this.Port, "/GetMotionDetect.cgi"));
		}
	}
}
