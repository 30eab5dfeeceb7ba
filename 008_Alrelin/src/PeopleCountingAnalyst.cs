/*
 * Counts people passing a channel's camera and turns the counts into events for the host. Each
 * frame goes to a motion analyzer chosen in Initialize. On a central server the flow result is
 * forwarded as a notify event. Elsewhere, and for notify events that arrive through
 * ProcessCommand, ProcessCounts updates cumulative totals, per-period results measured against a
 * baseline read from the event archive, and per-zone occupancy with overflow alerts. Totals are
 * written back to the archive as events so that they can be restored, and an FPS event goes out
 * once per one-second round. Initialize must run first, because the helpers used by frame and
 * command handling are created there.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Runtime.CompilerServices;
using Gardalor;
using Gardalor.Config;
using Gardalor.Archiving;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor.RealTimeFrameProviding;
using Gardalor.ScheduledReports;
using Gardalor.Util;
using Tracking.Server;
using Tracking.Common;
using Tracking.Common.Events;
using PeopleCounting.Common;

[System.Runtime.InteropServices.Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C")]
[PluginFlag]
[PluginHasGeneralSettings]
[PluginGUILocalizedName("Tracker.Plugins.PCCountingInternalPluginName")]
[PluginHasSettings]
public class PeopleCountingAnalyst : VideoAnalyst, IScheduledReportGenerator
{
    /// <summary>
    /// An FPS below this value marks the critical-FPS event as critical; it is compared against the
    /// Fps value of the timestamp statistics.
    /// </summary>
    const double CriticalFps = 7.0;

    long _totalIn; //накопленное значение IN
    long _totalOut; //накопленное значение OUT

    long _periodStartIn; //начальное значение IN за выбранный период
    long _periodStartOut; //начальное значение OUT за выбранный период

    bool _needZoneReset; //need to reset zone counter

    DateTime _lastZoneUpdateTime;
    /// <summary>
    /// Start of the current one-second round, shared by frame processing and notify events; its
    /// default of DateTime.MinValue makes the first call start a round.
    /// </summary>
    DateTime _lastRoundTime;

    /// <summary>
    /// Last period results sent in a CountersUpdatedEvent; a new event goes out only when a result
    /// differs or a new round starts.
    /// </summary>
    long _lastInResult;
    long _lastOutResult;

    ChannelSettings _channelSettings;
    GeneralSettings _generalSettings;

    bool _useFlowCounter=false;

    IMotionAnalyzer _motionAnalyzer;

    PeopleCounterAgregationDataSaver _syncScheduler; // Пул потоков для обработки статистики

    CounterCsvExporter _transactionExporter; // Экземпляр класса, записывающий данные синхронизации

    ScheduledReportGenerator _reportGenerator; // объект, помогающий собрать данные для формирования отчета
    PeopleCountingEventFetcher _eventFetcher; //объект, обслуживающий работу с видеоархивом

    RestrictTimer _resetScheduler; //объект, обслуживающий работу с периодами сброса счетчика

    /// <summary>
    /// Frame timestamp statistics that feed both the frame sampler and the FPS checks.
    /// </summary>
    DateTimeFlowStatistics _timestampStatistics;
    FrameSampler _frameSampler;
    
    FrameRateMonitor _frameDiagnostics;


    Guid _channelId;

    IArchiveEventsReader _archiveEventsReader;


    /// <summary>
    /// Reports whether the directional flow analyzer was chosen in Initialize.
    /// </summary>
    public bool _4YZi285Avu0yUTtcumdnILhmeuJ()
        {
        return _useFlowCounter;
        }

    /// <summary>
    /// The frame interval follows the analyzer choice: 1000/15 ≈ 66.7 ms with the flow counter and
    /// 1000/33 ≈ 30.3 ms otherwise.
    /// </summary>
    public TimeSpan _3wdRKcnaT5a3ShispkoL5oJpwqn()
        {
        return _useFlowCounter ? TimeSpan.FromMilliseconds( 1000.0 / 15 ) : TimeSpan.FromMilliseconds( 1000.0 / 33 );
        }

    public IScheduledReportCapability Capability
        {
        get
            {
            // A new capability object is returned on each read.
            return new ScheduledReportCapability();
            }
        }

    public bool _T76C69nsrtPb06prihdJuXqF2OH()
        {
        return true;
        }

    bool _clusterEventsEnabled;
    public bool ClusterEventsEnabled
        {
        get { return _clusterEventsEnabled; }
        set { _clusterEventsEnabled = value; }
        }

    public override void Initialize(Guid channelId, IPluginAnalystToolSet toolSet, PluginEnvironment env)
        {
        // Everything runs inside one try block, so an exception is only logged and the fields
        // after the failing step stay unset.
        try
            {
            ServerRoleForChannel = env.channelSettings.ServerRole;
            _channelId = channelId;

            var channelSettings = env.pluginSettings.channelSpecificSettings as ChannelSettings;
            // Settings of another type, or none at all, fall back to defaults.
            _channelSettings = channelSettings ?? ChannelSettings.GetDefaultSettings();

            var generalSettings = env.pluginSettings.generalSettings as GeneralSettings;
            _generalSettings = generalSettings ?? new GeneralSettings();

            _useFlowCounter = Gardalor.Analysis.TrackerNS.ChannelSettings.NeedFlowPeopleCounter(channelSettings);
            // The flow analyzer is built from the channel settings alone; the trajectory analyzer
            // also receives GenerateEvent, the tool set and the environment.
            if (_useFlowCounter)
                {
                _motionAnalyzer = new DirectionalFlowAnalyst(channelSettings);
                }
            else
                {
                _motionAnalyzer = new TrajectoryAnalyst(channelSettings, GenerateEvent, toolSet, env);
                }

            _timestampStatistics = new DateTimeFlowStatistics( 5000, 10, 5 * 1000 );
            _frameSampler = new FrameSampler(_timestampStatistics, 10);

            _eventFetcher = new PeopleCountingEventFetcher(channelId, toolSet.ArchiveEventsReader);

            // The reset schedule comes from the channel's own settings when the channel opts in,
            // otherwise from the general settings; the zero time is converted to UTC because
            // CheckCounterReset tests it against DateTime.UtcNow.
            if (_channelSettings.UseChannelResetCounterSettings)
                {
                CntResetPeriod resetPeriod = new CntResetPeriod( _channelSettings.CountingPeriodType );
                _resetScheduler = new RestrictTimer( _channelSettings.ZeroCountingTimeLocal.ToUniversalTime(), 
                    resetPeriod.Period );
                }
            else
                {
                CntResetPeriod resetPeriod = new CntResetPeriod( _generalSettings.CountingPeriodType );
                _resetScheduler =new RestrictTimer( _generalSettings.ZeroCountingTime.ToUniversalTime(), 
                    resetPeriod.Period );
                }


            _reportGenerator = ScheduledReportGenerator.Instance;
            _frameDiagnostics = new FrameRateMonitor("PC ANALYST", "PeopleCountingDeep", _channelId);

            _archiveEventsReader = toolSet.ArchiveEventsReader;

            //Synchorization Engine
            _syncScheduler = new PeopleCounterAgregationDataSaver(toolSet.ConfigReader,toolSet.ArchiveEventsReader, _channelSettings, channelId);

            CountingZoneRegistry.Instance.UpdateZones(_generalSettings.CountingZones);

            // The CSV exporter is created only when the transaction export file already exists, so
            // otherwise SaveSyncData exports nothing.
            if (File.Exists(CounterCsvExporter.TransactionExportName))
                {
                _syncScheduler.IsSaveEnabled =  false; //содержимое файла может сильно отличаться, поэтому синхронизация выключается
                _transactionExporter = CounterCsvExporter.Instance(toolSet.ConfigReader, _channelSettings); // Запись - чтение данных синхронизации
                }

            // MinValue lets the first zone update pass the one-second throttle in
            // UpdateZoneCounters.
            _lastZoneUpdateTime = DateTime.MinValue;
            }
        catch (Exception ex)
            {
             PluginLog.LogManager?.LogException(ex, "Ошибка при инициализации модуля подсчета посетителей");
            }
        }

    //fps - видеоданные вычитываются с источника
    public override void ProcessFrame(
        ImageData imageData,
        MotionMap motionMap,
        BackgroundImage background
        )
        {
        DateTime timeStamp = imageData.Timestamp;
        // Every frame timestamp feeds the FPS statistics, including frames that the sampler then
        // drops.
        _timestampStatistics.Add( timeStamp );

        // With the flow counter, only frames the sampler selects are analyzed; the rest return
        // here.
        if (_useFlowCounter)
            {
            _frameSampler.CountFrame();

            if (!_frameSampler.ShouldProcessFrame())
                return;
            }

        _frameDiagnostics.RecordFrame( timeStamp );

        bool bFirstRound = false;

        // A round starts when more than 1000 ms have passed since the last one; for example, with
        // the last round at 10.0 s, a frame at 11.2 s starts a new round and a frame at 10.9 s
        // does not.
        if (imageData.Timestamp - _lastRoundTime > TimeSpan.FromMilliseconds( 1000.0 ))
            {
            _lastRoundTime = imageData.Timestamp;
            bFirstRound = true;
            }

        OpticalFlowResult result = _motionAnalyzer.Analyze( 
            imageData, motionMap );

        //RPC - передача по сети
        if (ServerRoleForChannel == ServerRole.Central)
            {
            PeopleCountedNotifyEvent presult = new PeopleCountedNotifyEvent( result.FlowX,
                result.FlowY, result.FrameSize, imageData.Timestamp, DateTime.UtcNow );

            GenerateEvent( presult, false );

            }
        else
            {
            ProcessCounts( imageData.Timestamp, result.FlowX,
                result.FlowY, bFirstRound );

            SaveSyncData( result.FlowX, result.FlowY,
                _channelId, imageData.Timestamp );
            }
    
        // Генерация события критического FPS
        if (bFirstRound)
            {
            double fps = GetAverageFps( );

            PeopleCountingCriticalFpsEvent criticalFpsEvent =
                new PeopleCountingCriticalFpsEvent( IsFpsCritical( ), fps );
            GenerateEvent( criticalFpsEvent, false );
            }

        // Генерация события размера кластера
        if (ClusterEventsEnabled && !result.FrameSize.IsEmpty)
            {
            PeopleCountingClusterSizeEvent clusterSizeEvent =
                new PeopleCountingClusterSizeEvent( result.FrameSize );
            GenerateEvent( clusterSizeEvent, false );
            }
        }

    /// <summary>
    /// Zone-count and server-event commands are handled without a reply and then fall through; only
    /// the GetGenSettings and GetSettings tracking commands return a value, and everything else
    /// returns null.
    /// </summary>
    public override Object ProcessCommand(Object obj)
        {
        var setZoneCountCommand = obj as SetZoneCountCommand;
        if (setZoneCountCommand != null)
            {
            CountingZoneRegistry.Instance.SetCurrentCount( setZoneCountCommand.ZoneId, 
                setZoneCountCommand.Count );
            }

        var processEventFromServerCommand = obj as ProcessEventFromVideoAnalyticsServerCommand;
        if (processEventFromServerCommand != null)
            {
            ProcessEventFromVideoAnalyticsServer( processEventFromServerCommand.RawEvent );
            }

        var trackingCommand = obj as Tracking.Common.Command;

        if (trackingCommand == null)
            return null;

        if (trackingCommand.Type == CommandType.GetGenSettings)
            return _generalSettings;

        if (trackingCommand.Type == CommandType.GetSettings)
            return _channelSettings;

        return null;
        }

    public override void Dispose()
        {
        }

    public override PluginSettings ShowSettings(
        Guid channelId,
        ISettingsHost host,
        PluginSettings settings
        )
        {
        // The analyzer gets the new settings first, then the stored copy is replaced; the settings
        // object is returned unchanged.
        _motionAnalyzer.SetSettings( (ChannelSettings)settings.channelSpecificSettings );
        _channelSettings = (ChannelSettings)settings.channelSpecificSettings;
        return settings;
        }


    public async Task<IScheduledReportResult> GenerateReportAsync(IScheduledReportSettings reportSettings,
        CancellationToken token)
        {
        // Report building is delegated to the shared generator, which receives this channel's
        // archive reader and id.
        var result = await _reportGenerator.GenerateReportAsync( reportSettings, _archiveEventsReader,
            _channelId, token );
        return result;
        }

    void ProcessEventFromVideoAnalyticsServer(RawEvent rawEvent)
        {
        var presult = rawEvent as PeopleCountedNotifyEvent;
        if (presult != null)
            {
            ProcessNotifyEvent( presult );
            }
        }

    /// <summary>
    /// Handles counts computed elsewhere, using the event's frame timestamp for the one-second
    /// round it shares with ProcessFrame, so both paths update the same totals.
    /// </summary>
    void ProcessNotifyEvent( PeopleCountedNotifyEvent presult )
        {
        if (presult == null)
            return;

        bool bFirstRound = false;

        if (presult.FrameTimeStamp - _lastRoundTime > TimeSpan.FromMilliseconds( 1000.0 ))
            {
            _lastRoundTime = presult.FrameTimeStamp;
            bFirstRound = true;
            }

        ProcessCounts( presult.FrameTimeStamp, presult.InCount, presult.OutCount, bFirstRound );
        SaveSyncData( presult.InCount, presult.OutCount,
            _channelId, presult.FrameTimeStamp );
        }


    void SaveSyncData(
        long inCount,
        long outCount,
        Guid chId,
        DateTime timeStamp
        )
        {
        // The sync saver's timer is driven by incoming counts rather than by its own clock, and
        // only while saving is enabled.
        TriggerSyncTimer();
        _transactionExporter?.WriteCounters( inCount, outCount, chId, timeStamp);
        }

    void TriggerSyncTimer()
        {
        //если стоит адекватный таймаут ожидания и флаг true, таймер несет синхронизацию в файл
        if (_syncScheduler  != null &&  _syncScheduler.IsSaveEnabled)
            _syncScheduler.OnTimer();
        }

    bool IsFpsCritical( )
        {
        return _timestampStatistics.Fps < CriticalFps;
        }

    /// <summary>
    /// Converts the average interval in milliseconds to frames per second; for example, 40 ms gives
    /// 25, and a zero or negative average gives 0.
    /// </summary>
    double GetAverageFps( )
        {
        double interval = _timestampStatistics.Avg;
        double fps = 0;

        if (interval > 0)
            {
            fps = 1000d / interval;
            }
        return fps;
        }

    void UpdateCounters(long inCount, long outCount, bool bFirstRound)
        {
        // Both checks run before the new counts are added: CheckCounterReset acts only once the
        // fetcher reports IsQueried, and RestoreFromArchive acts only before that.
        CheckCounterReset();
        RestoreFromArchive();

        _totalIn += inCount;
        _totalOut += outCount;

        // Results are relative to the period baseline; for example, totals of 120 in and 80 out
        // against a baseline of 100 and 70 give 20 and 10.
        long inCountResult = _totalIn - _periodStartIn;
        long outCountResult = _totalOut - _periodStartOut;

        bool countersChanged;
        countersChanged = inCountResult != _lastInResult;
        countersChanged = countersChanged || !( outCountResult == _lastOutResult );

        // An event is sent at the start of each round even when nothing changed, so listeners get
        // the results about once per second while frames keep arriving.
        if (bFirstRound | countersChanged)
            {
            _lastInResult = inCountResult;
            _lastOutResult = outCountResult;

            var ourEvent = new CountersUpdatedEvent( inCountResult, outCountResult );
            GenerateEvent( ourEvent, false );
            }

        //сохранение данных в архив
        if (_eventFetcher.IsQueried && (inCount > 0 || outCount > 0))
            WriteArchiveEvent();
        }


    void ProcessCounts(DateTime timeStamp, long inCount, long outCount, bool bFirstRound)
        {

        long inCountAlert = inCount;
        long outCountAlert = outCount;

        // Only the first alert's variant is read, so Alerts must hold at least one entry; OnlyIn
        // drops out counts and OnlyOut drops in counts before both the totals and the zones see
        // them.
        if (_channelSettings.Alerts[0].PCVariant == PeopleCountingVariant.OnlyIn)
            outCountAlert = 0;
        else if (_channelSettings.Alerts[0].PCVariant == PeopleCountingVariant.OnlyOut)
            inCountAlert = 0;

        UpdateCounters( inCountAlert, outCountAlert, bFirstRound );
        UpdateZoneCounters( timeStamp, inCountAlert, outCountAlert );
        }

    void UpdateZoneCounters(DateTime timeStamp, long inCount, long outCount)
        {
        // Frames without activity update the zones at most once per second since the last zone
        // update; frames with activity always go through.
        bool bHasActivity = ( inCount > 0 || outCount > 0 );
        if (!bHasActivity)
            {
            if ((timeStamp - _lastZoneUpdateTime) < TimeSpan.FromSeconds( 1 ))
                return;
            }

        List<PeopleCountingZone> zones = CountingZoneRegistry.Instance.TryGetCountingZones( _channelId );
        if (zones == null || zones.Count == 0)
            return;

        // A reset requested by CheckCounterReset zeroes every zone of this channel before the new
        // counts are applied.
        if (_needZoneReset)
            {
            foreach (PeopleCountingZone zone in zones)
                {
                var temp = CountingZoneRegistry.Instance.GetCounter( zone.ZoneId );
                temp.CurrentCount = 0;
                }
            _needZoneReset = false;
            }

        var updatedCounters = new List<Tuple<PeopleCountingZone, long>>();
        foreach (PeopleCountingZone zone in zones)
            {
            var temp = CountingZoneRegistry.Instance.GetCounter( zone.ZoneId );
            // The net flow changes occupancy, floored at zero; for example, a count of 3 with 1 in
            // and 5 out becomes 0, not -1.
            temp.CurrentCount += inCount - outCount;
            temp.CurrentCount = Math.Max( temp.CurrentCount, 0 );
            var t = new Tuple<PeopleCountingZone, long>( zone, temp.CurrentCount );
            updatedCounters.Add( t );

            // The event is raised inside the loop with the list gathered so far, so the last event
            // raised carries every zone.
            var counterEvent = new ZoneCountUpdatedEvent( updatedCounters );
            GenerateEvent( counterEvent, false );

            _lastZoneUpdateTime = timeStamp;

            //overflow alert
            if (zone.MaxCount == 0)
                continue;

            // IsInitialized marks a raised alert: going above MaxCount sends one alert, staying
            // above sends nothing, and dropping back to MaxCount or below sends one alert-passed
            // event; with MaxCount 10, counts of 11, 12 and 9 give an alert, nothing, then a
            // passed event.
            if ( temp.CurrentCount > zone.MaxCount)
                {
                if (temp.IsInitialized)
                    {
                    continue;
                    }
                temp.IsInitialized = true;
                var alertEvent = new PeopleCountingZoneAlertEvent( zone.ZoneName );
                GenerateEvent( alertEvent, true );
                }
            else
                {
                if (!temp.IsInitialized)
                    continue;
                temp.IsInitialized = false;
                var alertPassedEvent = new PeopleCountingZoneAlertPassedEvent( zone.ZoneName );
                GenerateEvent( alertPassedEvent, false );
                }
            }
        }

    /// <summary>
    /// Seeds the totals from the last archived statistics until the fetcher reports IsQueried; if
    /// the archive returns no event, the current totals are written so that a later restore has
    /// one.
    /// </summary>
    void RestoreFromArchive()
        {
        if ( _eventFetcher.IsQueried)
            return;

        InOutCounts archiveEvent;
        bool got = _eventFetcher.TryGetLastStatistics(out archiveEvent);
        if (!got)
            return; //либо не создан, либо еще не наступил момент первого результата

        if (archiveEvent == null)
            {
            WriteArchiveEvent();
            }
        else
            {
            _totalIn += archiveEvent.InCount;
            _totalOut += archiveEvent.OutCount;
            }
        }

    /// <summary>
    /// Moves the period baseline when a reset is due. The reset type is picked from the channel or
    /// general settings by the same rule as in Initialize. Nothing happens while resetting is
    /// disabled or the archive has not been queried, and wall-clock UTC time, not frame time,
    /// decides whether a reset is due.
    /// </summary>
    void CheckCounterReset()
        {
        CntResetPeriodType resetPeriodType;
        if (_channelSettings.UseChannelResetCounterSettings)
            resetPeriodType = _channelSettings.CountingPeriodType;
        else
            resetPeriodType = _generalSettings.CountingPeriodType;

        bool resetPeriodEnabled = resetPeriodType != CntResetPeriodType.Disabled;

        bool doNeedReset = _eventFetcher.IsQueried & resetPeriodEnabled;

        if (doNeedReset == false )
            return;

        var timestamp = DateTime.UtcNow;

        if (!_resetScheduler.IsDue( timestamp ))
            return;

        // The aligned time is marked before the archive lookup, and the baseline is read from the
        // archived statistics at that time.
        var newTime = _resetScheduler.AlignToInterval( timestamp );
        _resetScheduler.MarkTick( newTime );

        //передвигаем указатель
        //получаем эвент с назначенного времени(он первый после него)
        InOutCounts archiveEvent;
        bool got = _eventFetcher.TryGetLastStatistics(newTime, out archiveEvent);
        if (!got)
            return; //либо не создан, либо еще не наступил момент первого результата

        if (archiveEvent == null)
            return;

        //read init values (requires video analytics server)
        _periodStartIn = archiveEvent.InCount;
        _periodStartOut = archiveEvent.OutCount;

        _needZoneReset = true;
        }


    void WriteArchiveEvent()
        {
        // Archives the cumulative totals, which RestoreFromArchive adds back on a later start; if
        // GenerateEvent is null, the event is skipped.
        var ourEvent = new PeopleCountingEvent {InCount = _totalIn, OutCount = _totalOut};
        GenerateEvent?.Invoke( ourEvent, false );
        }

}
