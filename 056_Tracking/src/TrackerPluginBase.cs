/*
 * Serves as the base for tracker plugins, holding one NativeTracker per channel. Initialize clones
 * the host settings and calls InitializeTracker, which creates the timestamp statistics, the frame
 * limiter and the tracker, and may install the tracker as the host's motion detector. ProcessFrame
 * needs InitializeTracker to have succeeded, because it uses the statistics and limiter without
 * checks. It passes frames to OnProcessFrame only when they survive throttling and the first alert
 * uses optical flow. Subclasses supply the tracker type and the hook methods.
 */
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using System;
using System.Runtime.InteropServices;
using Command = Tracking.Common.Command;

public abstract class TrackerPluginBase : VideoAnalyst
{
	protected ChannelSettings _channelSettings;

	protected NativeTracker tracker;
	protected Gardalor.Analysis.TrackerNS.GeneralSettings _generalSettings;

	public event TrackerPluginBase.RecognitionHandler RecognitionCompleted;

	/// <summary>
	/// A passive plugin drops generated events, skips EnsureInitialized and uses a fixed 8 fps.
	/// </summary>
	bool _isPassive;

	protected Guid _channelId;

	private DateTimeFlowStatistics _timestampStatistics;

	/// <summary>
	/// Compared with the average frame interval, which GetAverageFps treats as milliseconds, so
	/// frames more than 100 ms apart, that is below 10 fps, count as low rate.
	/// </summary>
	private const double LowFrameRateThreshold = 100.0;

	private IPluginAnalystToolSet _pluginAnalystToolSet;

	private TrackerFrameRateLimiter _frameRateLimiter;

	public NativeTracker Tracker
	{
		get
		{
			return this.tracker;
		}
		set
		{
			this.tracker = value;
		}
	}

	public bool IsPassive
	{
		get
		{
			return this._isPassive;
		}
		set
		{
			this._isPassive = value;
		}
	}
	protected Guid ChannelId
	{
		get
		{
			return this._channelId;
		}
	}

	protected virtual object CreateAdditionalOptions()
	{
		return null;
	}

	public void InitializeTracker(bool b)
	{
		// Without channel settings nothing is created, and the statistics and limiter stay null.
		if (_channelSettings == null)
			return;
		// таймстемп
		this._timestampStatistics = new DateTimeFlowStatistics(5000.0, 10, 5000L);
		// Processing is limited to about 10 fps.
		this._frameRateLimiter = new TrackerFrameRateLimiter(this._timestampStatistics, 10);

		this.OnInitialize(b);
		// A new tracker is built when none exists or when b forces re-creation.
		if (this.Tracker == null | b)
		{
			object additionalOptions = this.CreateAdditionalOptions();
			var type = GetTrackerType();
			this.Tracker = new NativeTracker(this.GenerateEvent, this._channelSettings, this._channelId, additionalOptions, type);
			this.Tracker.RecognitionComplete += new RecogResultHandler(this.TrackerRecognitionComplete);
			// The tracker replaces the host's motion detector only when the settings need no flow
			// people counter.
			if (!Gardalor.Analysis.TrackerNS.ChannelSettings.NeedFlowPeopleCounter(this._channelSettings))
			{
				ReplaceMotionDetector?.Invoke(this.Tracker);
			}
		}
	}

	protected virtual void OnInitialize(bool b)
	{
	}

	protected virtual bool ShouldSkipFrame()
	{
		return false;
	}

	protected virtual void OnStopped()
	{
	}

	public void Stop()
	{
		if (this.Tracker != null)
		{
			this.Tracker.ReleaseResources();
			this.Tracker.RecognitionComplete -= new RecogResultHandler(this.TrackerRecognitionComplete);
			this.Tracker = null;
		}
		this.OnStopped();
	}

	private void TrackerRecognitionComplete(RecogResult res)
	{
		if (this.RecognitionCompleted != null)
			this.RecognitionCompleted(res);
	}

	public override void Initialize(Guid b, IPluginAnalystToolSet g, global::Gardalor.PluginEnvironment h)
	{
		if (g == null)
			throw new ArgumentNullException("pluginAnalystToolSet");
		// Any existing tracker releases its resources before the plugin is set up again.
		this.Dispose();
		this._pluginAnalystToolSet = g;
		this._isPassive = false;
		this._channelId = b;
		this.GetAnalyzeTemp(b);

		try
		{
			PluginSettings pluginSettings = this.CloneSettings(h.pluginSettings);
			this._channelSettings = (ChannelSettings)pluginSettings.channelSpecificSettings;
			this._generalSettings = (Gardalor.Analysis.TrackerNS.GeneralSettings)pluginSettings.generalSettings;
			this.InitializeTracker(false);
		}
		catch (Exception ex)
		{
			// Failures are only logged, so the plugin can be left without settings or a tracker.
			LoggerStore.Write(ex, "Ошибка при инициализации модуля трекера");
		}
	}

	/// <summary>
	/// Falls back to 10.0 when the channel is not found in the configuration.
	/// </summary>
	private double GetAnalyzeTemp(Guid b)
	{
		// получаем конфигурацию канала
		double channelTemp = 10.0;

		var channel = this._pluginAnalystToolSet.ConfigReader.FindChannel(b);
		if (channel != null)
			channelTemp = channel.AnalyzeTemp;
		return channelTemp;
	}

	/// <summary>
	/// Stores cloned settings for the next InitializeTracker without touching a running tracker. It
	/// returns the caller's object, not the clone.
	/// </summary>
	public PluginSettings ApplySettings(Guid b, Gardalor.Analysis.ISettingsHost g, PluginSettings h)
	{
		PluginSettings pluginSettings = this.CloneSettings(h);
		this._channelSettings = (ChannelSettings)pluginSettings.channelSpecificSettings;
		this._generalSettings = (Gardalor.Analysis.TrackerNS.GeneralSettings)pluginSettings.generalSettings;
		return h;
	}

	public override object ProcessCommand(object b)
	{
		Command command = b as Command;
		if (command == null)
			return null;
		// General settings are answered here; every other command goes to the tracker, or yields
		// null when there is none.
		if (command.Type == CommandType.Gs)
		{
			return this._generalSettings;
		}
		else if (this.tracker != null)
			return this.tracker.HandleCommand(b);
		else
			return null;
	}


	public override void ProcessFrame(ImageData b, MotionMap g, BackgroundImage h)
	{
		// таймштамп
		DateTime timestamp = b.Timestamp;
		// Every frame is timed before throttling, so the fps measurement covers all incoming
		// frames, including skipped ones.
		_timestampStatistics.Add(timestamp);
		// он ограничивает максимальный фпс обработки/детектора
		_frameRateLimiter.AdvanceFrame();
		if (!_frameRateLimiter.ShouldProcess())
			return;
		if (!this.IsPassive)
			this.EnsureInitialized();

		try
		{
			// если не включены оптосдвиги, то игнорируем эту функцию
			if (_channelSettings.Alerts.Count == 0 || !_channelSettings.Alerts[0].UseOpticalFlow)
				return;
			double fps;
			if (!IsPassive)
			{
				fps = this.GetAverageFps();
			}
			else
			{
				fps = 8;
			}
			this.OnProcessFrame(b, h, fps);
		}
		catch (Exception ex)
		{
			ErrorLog.Write(ex, "Ошибка при попытке обработать кадр");
		}
	}

	protected virtual void OnProcessFrame(ImageData b, BackgroundImage g, double h)
	{
	}

	protected virtual void EnsureInitialized()
	{
	}

	protected bool IsLowFrameRate()
	{
		var time = this._timestampStatistics.Avg;
		return time > TrackerPluginBase.LowFrameRateThreshold;
	}

	private double GetAverageFps()
	{
		var avgTime = this._timestampStatistics.Avg;
		double result = 0.0;
		// An average of 40 ms gives 25 fps; an average of zero or less gives 0.
		if (avgTime > 0.0)
			result = 1000.0 / avgTime;
		return result;
	}

	public VAPixelFormat GetPixelFormat()
	{
		return VAPixelFormat.YUYV;
	}

	public bool SupportsMotionMap()
	{
		return true;
	}

	public bool IsSingleInstance()
	{
		return false;
	}

	public override void Dispose()
	{
		// Releases resources but keeps the tracker reference, unlike Stop.
		if (this.tracker != null)
		{
			this.tracker.ReleaseResources();
		}
	}

	internal void OnGenerateEvent(RawEvent externalEvent, bool generateAlarm)
	{
		if (this._isPassive)
			return;
		// передача события
		if (GenerateEvent != null)
			GenerateEvent(externalEvent, generateAlarm);
	}

	// гарантирует наличие хоть каких-то настроек
	protected virtual PluginSettings CloneSettings(PluginSettings b)
	{
		// Missing settings are filled in on the caller's object itself before cloning, and a null
		// clone falls back to fresh defaults.
		if (b.generalSettings == null)
			b.generalSettings = new Gardalor.Analysis.TrackerNS.GeneralSettings();
		if (b.channelSpecificSettings == null)
			b.channelSpecificSettings = new ChannelSettings();
		PluginSettings result = new PluginSettings
		{
			channelSpecificSettings = ((ChannelSettings)b.channelSpecificSettings).Clone() ?? new ChannelSettings(),
			generalSettings = ((Gardalor.Analysis.TrackerNS.GeneralSettings)b.generalSettings).Clone() ?? new Gardalor.Analysis.TrackerNS.GeneralSettings()
		};
		return result;
	}

	abstract protected TrackerType GetTrackerType();

	public delegate void RecognitionHandler(RecogResult res);
}
