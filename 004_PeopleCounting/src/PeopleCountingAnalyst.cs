/*
 * Server-side people-counting analyst: it builds a PeopleCountingProcessor when processing starts,
 * hands each video frame to it and forwards the processor's events through GenerateEvent.
 * Initialize stores the archive events reader that each processing context receives, and creates
 * the data archiver that OnReset ticks. SubscribeFrameHandlers connects the processor's
 * cluster-size and count callbacks to the ClusterSizeChanged and CountsChanged events, which the
 * settings client listens to. TaskTracker passes a command to the processor only when the base
 * class returns nothing for it.
 */
using System;
using System.Windows;

using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.GUI;

using Alrelin;
using Alrelin.ZalraRo;

[
    System.Runtime.InteropServices.Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C"),

    PluginHasSettings,
    PluginGUILocalizedName("Tracker.Plugins.PCCountingInternalPluginName")
]
public class PeopleCountingAnalyst : BaseTrackerAnalyst
{
    public delegate void ClusterSizeChangedHandler(Size clusterSize);

    public delegate void PeopleCountChangedHandler(int inCount, int outCount);

    public event ClusterSizeChangedHandler ClusterSizeChanged;
    public event PeopleCountChangedHandler CountsChanged;

    /// <summary>
    /// Created in StartProcessing, and disposed and cleared in StopProcessing, so null means no
    /// processing. Overlay and SubscribeFrameHandlers use it directly and need it to exist.
    /// </summary>
    private PeopleCountingProcessor _processor;
    private IArchiveEventsReader _archiveEventsReader;
    private PcDataArchiver _dataArchiver;
    private PeopleCountingConfigFile _configFile;

    protected IArchiveEventsReader ArchiveEventsReader => _archiveEventsReader;

    public override bool AllowsRealTimeProcessing => true;

    protected override PluginSettings EnsureDefaultAlerts(PluginSettings pluginSettings)
    {
        PluginSettings res = base.EnsureDefaultAlerts(pluginSettings);
        var tracerSettings = (ChannelSettings)res.channelSpecificSettings;

        // Forces exactly one alert: a null list or any count other than one is replaced by a
        // single PEOPLE_COUNTING alert, so two existing alerts become one new default alert.
        if (tracerSettings.Alerts == null || tracerSettings.Alerts.Count != 1)
        {
            tracerSettings.Alerts = new System.Collections.Generic.List<AlertSettings> { new AlertSettings(AlertType.PEOPLE_COUNTING) };
        }

        return res;
    }

    public void SubscribeFrameHandlers()
    {
        // The processor's callbacks go through the Raise methods, which read the events at the
        // moment of raising, so handlers attached after this call still receive updates.
        _processor.SetClusterSizeHandler(new ClusterSizeUpdateHandler(RaiseClusterSizeChanged));
        _processor.SetCountHandler(new CountUpdateHandler(RaiseCountsChanged));
    }

    public void RaiseClusterSizeChanged(Size clusterSize)
    {
        ClusterSizeChanged?.Invoke(clusterSize);
    }

    public void RaiseCountsChanged(int inCount, int outCount)
    {
        CountsChanged?.Invoke(inCount, outCount);
    }

    public PeopleCountingOverlay Overlay
    {
        get
        {
            return _processor.GetOverlay();
        }
        set
        {
            _processor.SetOverlay(value);
        }
    }

    protected override object CreateAnalysisContext()
    {
        PeopleCountingContext peopleCountingContext = new PeopleCountingContext();
        peopleCountingContext.SetArchiveEventsReader(ArchiveEventsReader);
        peopleCountingContext.SetIsLive(base.GetIsLive());

        PeopleCountingContext res = peopleCountingContext;
        return res;
    }

    protected override Gardalor.Analysis.TrackerNS.TrackerType GetTrackerType()
    {
        return Gardalor.Analysis.TrackerNS.TrackerType.PeopleCounting;
    }

    protected override void StartProcessing(bool isVideoStreamChanged)
    {
        // Nothing is built unless the channel settings call for the flow counter, and an existing
        // processor is kept unless the video stream changed.
        if (ChannelSettings.NeedFlowPeopleCounter(_channelSettings))
        {
            if (isVideoStreamChanged || IsProcessorMissing())
            {
                PeopleCountingContext peopleCountingContext = new PeopleCountingContext();
                peopleCountingContext.SetArchiveEventsReader(_archiveEventsReader);
                peopleCountingContext.SetIsLive(m_bIsLive);

                PeopleCountingContext resultProcessor = peopleCountingContext;
                _processor = new PeopleCountingProcessor(_channelSettings, resultProcessor, base.HasEnoughFps());
                _processor.GenerateEvent += GenerateEvent;
            }
        }
    }

    protected override bool IsProcessorMissing()
    {
        return _processor == null;
    }

    protected override void OnReset()
    {
        base.OnReset();

        // Each reset ticks the archiver only while saving is enabled; Initialize turns saving off
        // when a config file is used.
        if (_dataArchiver != null && _dataArchiver.SaveEnabled)
            _dataArchiver.Tick();
    }

    protected override void StopProcessing()
    {
        if (_processor != null)
        {
            // After disposal, unsubscribing and nulling, IsProcessorMissing reports true, so the
            // next StartProcessing builds a fresh processor.
            _processor.Dispose();
            _processor.GenerateEvent -= GenerateEvent;
            _processor = null;
        }
    }

    protected override void ProcessFrame(ImageData imageData, BackgroundImage backgroundImage, double fps)
    {
        if (_processor == null)
            return;

        // Frames are dropped while the processor needs a background image and none has been
        // supplied yet.
        if (_processor.NeedBackgroundImage() && backgroundImage == null)
            return;

        //если фпс меньше допустимого, запускаем событие
        if (!base.HasEnoughFps())
        {
            // The critical-FPS event is raised on every low-FPS frame, and that frame is still
            // processed below.
            PeopleCountingCriticalFpsEvent evt = new PeopleCountingCriticalFpsEvent(base.GetRealTimeNow(), fps);
            GenerateEvent(evt, false);

            // On each low-FPS frame where the processor asks for it, the handler is removed and
            // added back, so GenerateEvent stays subscribed exactly once.
            if (_processor.NeedRecreateOnLowFrames())
            {
                _processor.GenerateEvent -= GenerateEvent;
                _processor.GenerateEvent += GenerateEvent;
            }
        }

        _processor.ProcessImage(imageData, backgroundImage);
    }

    public override bool IsThreadSafe => true;

    public override void Initialize(System.Guid channelId, IPluginAnalystToolSet toolSet, PluginEnvironment env)
    {
        _archiveEventsReader = toolSet.ArchiveEventsReader;

        base.Initialize(channelId, toolSet, env);
        // A failure while building the archiver or loading the config file is logged and
        // swallowed, and whatever was set before the failure stays in place.
        try
        {
            _dataArchiver = new PcDataArchiver(toolSet.ConfigReader, _archiveEventsReader, _channelSettings, channelId);

            // When the config file exists, it replaces archiving: saving is disabled and the
            // processor gets the shared config instance. This happens only if a processor already
            // exists at this point.
            if (System.IO.File.Exists(PeopleCountingConfigFile.ConfigFilename) && _processor != null)
            {
                _dataArchiver.SaveEnabled = false;
                _configFile = PeopleCountingConfigFile.Instance(toolSet.ConfigReader, _channelSettings);
                _processor.SetConfigFile(_configFile);
            }
        }
        catch (Exception ex)
        {
            Logger.Debug(ex, "Ошибка при инициализации модуля подсчета посетителей");
        }
    }

    public override object TaskTracker(object parameter)
    {
        // Parameters that are not a Command return null. The base class is asked first, and a
        // non-null base result ends the lookup.
        Command command = parameter as Command;
        if (command == null)
            return null;

        object obj = base.TaskTracker(parameter);
        if (obj != null)
            return obj;

        if (_processor != null)
            return _processor.TaskTracker(parameter);

        return null;
    }
}
