/*
 * Drives one native channel frame by frame. Settings are stored, then converted and applied lazily
 * on the first frame after each change, because the conversion needs that frame's width and
 * height. Each processed frame fills a RecogResult, which is kept as PrevResult and raised through
 * ResultReady.
 */
using System;

using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;

public class ChannelTracker
{
	public const int NoChannel = -1;
	private IntPtr _handle;
	private ChannelSettings _settings;
	private bool _paramsApplied;
	private readonly TrackerType _type;
	public event _JernCAaAMLl3kjzVOIffL4l9tHy ResultReady;

	public ChannelTracker(ChannelSettings settings, IntPtr channelHandle, TrackerType type)
	{
		_handle = channelHandle;
		PrevResult = null;
		_type = type;
		SetSettings(settings);
	}

	private static float Clamp01(float x)
	{
		if (x < 0f) return 0f;
		if (x > 1f) return 1f;
		return x;
	}

	/// <summary>
	/// Applies only to Analytics with exactly one alert. The object size limits become half to 1.2
	/// times the alert's size, clamped to 0..1: a width of 0.4 gives 0.2 to 0.48, and a width of
	/// 1.0 gives 0.5 to 1. The values are written into the stored settings object itself.
	/// </summary>
	private void AdjustObjectSizeLimits()
	{
		if (_type != TrackerType.Analytics) return;
		if (_settings != null && _settings.Alerts != null && _settings.Alerts.Count == 1)
		{
			AlertSettings a = _settings.Alerts[0];
			_settings.MinIxObjWidth = Clamp01(a.ObjWidth_PC / 2f);
			_settings.MinIxObjHeight = Clamp01(a.ObjHeight_PC / 2f);
			_settings.MaxIxObjWidth = Clamp01(a.ObjWidth_PC * 1.2f);
			_settings.MaxIxObjHeight = Clamp01(a.ObjHeight_PC * 1.2f);
		}
	}

	public void ProcessImage(RecogResult res, ref DetectionInfo info)
	{
		long time = info.timeStamp;
		if (res == null)
		{
			// When no result is passed in, a new one is created; it still becomes PrevResult and
			// is sent to subscribers.
			res = new RecogResult(0, time);
		}
		if (!_paramsApplied)
		{
			AdjustObjectSizeLimits();
			LibChannelParamWrapper wrp = CoordinateConverter.GetWrapper(_settings, info.width, info.height, _type);
			ChannelNative.SetParams(ref _handle, wrp);
			_paramsApplied = true;
		}
		bool needAllTracksRaltime = _type == TrackerType.Analytics;
		ChannelNative.ProcessImage(ref _handle, ref info, time, res, false, needAllTracksRaltime);
		PrevResult = res;
		if (this.ResultReady != null)
		{
			this.ResultReady(res);
		}
	}

	public void SetSettings(ChannelSettings settings)
	{
		this._paramsApplied = false;
		this._settings = settings;
	}

	public ChannelSettings GetSettings()
	{
		return this._settings;
	}

	public ChannelBackParams GetBackParam(int pyrNo)
	{
		ChannelBackParams backOpt = new ChannelBackParams
		{
			pyrNo = pyrNo
		};
		NativeMethods.GetBackParams(ref this._handle, ref backOpt);
		return backOpt;
	}

	public RecogResult PrevResult { get; private set; }

	/// <summary>
	/// Replaces all motion zones with a 1x1 map holding the value 1; the fixed block pins the array
	/// for the duration of the native call.
	/// </summary>
	public unsafe void UpdateMotionZone()
	{
		if (this._handle != IntPtr.Zero)
		{
			NativeMethods.ClearMotionZones(ref this._handle);
			MDZoneInfo mDZoneInfo = default(MDZoneInfo);
			byte[] array = new byte[]
			{
				1
			};
			mDZoneInfo.mapWidth = 1;
			mDZoneInfo.mapHeight = 1;
			fixed (byte* ptr = array)
			{
				mDZoneInfo.map = ptr;
				NativeMethods.SetMotionZones(ref this._handle, ref mDZoneInfo);
			}
		}
	}
}
