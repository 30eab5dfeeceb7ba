/*
 * Base analyst plugin that owns one NativeTracker per channel. Initialize disposes any earlier
 * tracker, reads the channel's configured analysis rate, works on a clone of the plugin settings
 * and creates the tracker. ProcessFrame records each frame timestamp in flow statistics and passes
 * the measured FPS to ProcessFrameCore. Subclasses supply the tracker type and extra options and
 * can hook into recreation, release and the start of each frame. Tracker-settings commands are
 * answered here; other commands go to the tracker.
 */
using System;
using System.Text;
using System.Windows.Threading;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;

public abstract class TrackerAnalystBase : VideoAnalyst
{
	protected ChannelSettings _channelSettings;

	protected GeneralSettings _generalSettings;

	protected NativeTracker Tracker;

	protected Guid ChannelId;

	private bool _eventsSuppressed;

	private double _requiredFps;

	private DateTimeFlowStatistics _timestampStatistics;

	/// <summary>
	/// An average gap above 125 ms between frames, that is under 8 frames per second, counts as
	/// slow.
	/// </summary>
	private const double SlowFrameIntervalMs = 125.0;

	private DispatcherTimer _timer;

	private int _counter;

	protected abstract TrackerType GetTrackerType();

	protected Guid ChannelGuid
	{
		get
		{
			return ChannelId;
		}
	}

	protected virtual object GetAdditionalOptions()
	{
		return null;
	}

	/// <summary>
	/// Without channel settings nothing happens, not even the hook. When force is false, an
	/// existing tracker is kept.
	/// </summary>
	private void RecreateTracker(bool force)
	{
		if (_channelSettings == null)
		{
			return;
		}
		OnBeforeRecreate(force);
		if (Tracker == null || force)
		{
			object additionalOptions = GetAdditionalOptions();
			TrackerType trackerType = GetTrackerType();
			Tracker = new NativeTracker(GenerateEvent, _channelSettings, ChannelId, additionalOptions, trackerType);
			// The tracker takes over motion detection only when the channel does not need the flow
			// people counter.
			if (!ChannelSettings.NeedFlowPeopleCounter(_channelSettings))
			{
				if (ReplaceMotionDetector != null)
				{
					ReplaceMotionDetector(Tracker);
				}
			}
		}
	}

	protected virtual void OnBeforeRecreate(bool force)
	{
	}

	protected virtual bool ShouldDropFrame()
	{
		return false;
	}

	protected virtual void OnTrackerReleased()
	{
	}

	private void ReleaseTracker()
	{
		if (Tracker != null)
		{
			Tracker.ReleaseResources();
			Tracker = null;
		}
		OnTrackerReleased();
	}

	public override void Initialize(Guid cameraId, IArchiveEventsReader archiveReader, PluginEnvironment environment)
	{
		// Disposing first lets repeated Initialize calls release the previous tracker before a new
		// one is built.
		Dispose();
		_eventsSuppressed = false;
		ChannelId = cameraId;
		_requiredFps = GetRequiredFps(cameraId);
		_timestampStatistics = new DateTimeFlowStatistics(5000.0, 10, 5000);
		try
		{
			PluginSettings settings = CloneSettings(environment.pluginSettings);
			// A settings object of the wrong type makes the cast throw; the catch below logs it
			// and no tracker is created.
			_channelSettings = (ChannelSettings)settings.channelSpecificSettings;
			_generalSettings = (GeneralSettings)settings.generalSettings;
			RecreateTracker(force: false);
		}
		catch (Exception ex)
		{
			MessageLogger.Log(ex, "Ошибка при инициализации модуля трекера");
		}
	}

	private double GetRequiredFps(Guid channelId)
	{
		ChannelsConfig channelsConfig = Settings.Config.ChannelsConfig;
		// The default is 10 when no channel matches. If several match, the last one wins.
		double result = 10.0;
		foreach (SecChannel secChannel in channelsConfig.SecChannels)
		{
			if (secChannel.Id == channelId)
			{
				result = secChannel.AnalyzeTemp;
			}
		}
		return result;
	}

	public override PluginSettings GetDefaultSettings(Guid cameraId, ISettingsHost settingsHost, PluginSettings pluginSettings)
	{
		return pluginSettings;
	}

	public override object HandleCommand(object command)
	{
		// GetTrackerSettings is answered even when no tracker exists; other commands need a
		// tracker, or they return null.
		Command trackerCommand = command as Command;
		if (trackerCommand != null)
		{
			if (trackerCommand.Type == CommandType.GetTrackerSettings)
			{
				return _generalSettings;
			}
			if (Tracker != null)
			{
				return Tracker.HandleCommand(command);
			}
		}
		return null;
	}

	public override void ProcessFrame(ImageData image, MotionMap motionMap, BackgroundImage backgroundImage)
	{
		BeforeFrame();
		try
		{
			// A frame without a motion map is skipped after BeforeFrame has already run, so its
			// timestamp is not counted.
			if (motionMap == null)
			{
				return;
			}
			DateTime timestamp = image.Timestamp;
			_timestampStatistics.Add(timestamp);
			double fps = GetActualFps();
			ProcessFrameCore(image, motionMap, backgroundImage, fps);
		}
		catch (Exception ex)
		{
			ExceptionLogger.Log(ex, "Ошибка при попытке обработать кадр");
		}
	}

	protected virtual void ProcessFrameCore(ImageData image, MotionMap motionMap, BackgroundImage backgroundImage, double fps)
	{
	}

	protected virtual void BeforeFrame()
	{
	}

	protected bool IsSlowFrameRate()
	{
		double avg = _timestampStatistics.Avg;
		return avg > SlowFrameIntervalMs;
	}

	private double GetActualFps()
	{
		// Avg is read as milliseconds per frame. For example, 40 ms gives 1000 / 40 = 25 FPS, and
		// an average of zero or less gives 0 instead of dividing by zero.
		double avg = _timestampStatistics.Avg;
		double result = 0.0;
		if (avg > 0.0)
		{
			result = 1000.0 / avg;
		}
		return result;
	}

	public override VAPixelFormat PixelFormat()
	{
		return VAPixelFormat.BGR;
	}

	public override bool NeedsBackgroundImage()
	{
		return true;
	}

	public override bool RequiresFullFrame()
	{
		return false;
	}

	public override void Dispose()
	{
		// The timer is stopped only while the exception logger is active.
		if (ExceptionLogger.IsActive() && _timer != null)
		{
			_timer.Stop();
		}
		if (Tracker != null)
		{
			Tracker.ReleaseResources();
			Tracker = null;
		}
	}

	/// <summary>
	/// Forwards tracker events unless _eventsSuppressed is set, which Initialize clears.
	/// </summary>
	internal void OnGenerateEvent(RawEvent externalEvent, bool generateAlarm)
	{
		if (_eventsSuppressed)
		{
			return;
		}
		if (GenerateEvent != null)
		{
			GenerateEvent(externalEvent, generateAlarm);
		}
	}

	protected virtual PluginSettings CloneSettings(PluginSettings settings)
	{
		// Missing sections are filled in on the caller's object itself before cloning. A clone
		// that returns null is replaced with fresh defaults.
		if (settings.generalSettings == null)
		{
			settings.generalSettings = new GeneralSettings();
		}
		if (settings.channelSpecificSettings == null)
		{
			settings.channelSpecificSettings = new ChannelSettings();
		}
		PluginSettings result = new PluginSettings
		{
			channelSpecificSettings = ((ChannelSettings)settings.channelSpecificSettings).Clone() ?? new ChannelSettings(),
			generalSettings = ((GeneralSettings)settings.generalSettings).Clone() ?? new GeneralSettings()
		};
		return result;
	}

	private string GetStatisticsDescription()
	{
		StringBuilder stringBuilder = new StringBuilder();
		// The line is written only when the statistics are current, which also guards the division
		// by Avg.
		if (_timestampStatistics.IsStatisticsActual(5000))
		{
			double avg = _timestampStatistics.Avg;
			double min = _timestampStatistics.Min;
			double max = _timestampStatistics.Max;
			double last = _timestampStatistics.Last;
			double fps = 1000.0 / _timestampStatistics.Avg;
			if (stringBuilder.Length > 0)
			{
				stringBuilder.Append(Environment.NewLine);
			}
			stringBuilder.Append($"ImageDataTimestamp ms/f: max={max:00}|avg={avg:00}|min={min:00}|cur={last:00}|fpsAct={fps:00}|fpsReq={_requiredFps:00}");
		}
		return stringBuilder.ToString();
	}

	protected TrackerAnalystBase()
	{
	}
}
