/*
 * Connects the tracker plugin to its host. PluginBase.Initialize wires error logging and
 * application info, calls the subclass's OnInitialize, and then registers the tracker's external
 * event types. TrackerPlugin's OnInitialize registers the analyst client and a real-time
 * visualizer for it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Analysis;

public abstract class PluginBase : IPlugin
{
    /// <summary>
    /// Static, so it is shared by every PluginBase subclass; once any instance completes
    /// Initialize, later calls skip event registration.
    /// </summary>
    private static bool finishedLoading = false;

    public abstract void OnInitialize(IPluginHost host);

    /// <summary>
    /// guid модуля
    /// </summary>
    public abstract Guid Id { get; }

    /// <summary>
    /// имя модуля
    /// </summary>
    public abstract string Name { get; }

    /// <summary>
    /// какому проекту принадлежит плагин
    /// </summary>
    public string ProductName
    {
        get {
            return "Macroscop";
        }
    }

    public void Initialize(IPluginHost host)
    {
        // Logging setup and OnInitialize run on every call; only the event registration below is
        // guarded by finishedLoading.
        ErrorHandlerRegistry.Register(new ErrorHandlerRegistry.LogErrorHandler(LogError));
        var logMgr = host.GetLogManager();
        logMgr.CreateLogger("ErrorTracker");
        Logger.ErrLog = logMgr.GetLogger("ErrorTracker");
        AppInfoHolder.AppInfoProp = host.GetAppInfo();

        OnInitialize(host);

        if (finishedLoading) return;

        host.RegisterExternalEvent(typeof(SmoothTrackEvent));
        host.RegisterExternalEvent(typeof(TrackElementEvent));
        host.RegisterExternalEvent(typeof(TrackElementExEvent));
        host.RegisterExternalEvent(typeof(TrackMoLinkEvent));
        host.RegisterExternalEvent(typeof(TrackResolveEvent));
        host.RegisterExternalEvent(typeof(TrackAlertEvent));
        host.RegisterExternalEvent(typeof(TrackAlertSaveableEvent));
        host.RegisterExternalEvent(typeof(TrackAlertZonesUpdateEvent));
        host.RegisterExternalEvent(typeof(TrackAlertZoneElementEvent));
        host.RegisterExternalEvent(typeof(NewFrameProcessedEvent));

        finishedLoading = true;
    }

    /// <summary>
    /// Forwards registered error messages to the logger assigned in Initialize.
    /// </summary>
    private void LogError(string msg)
    {
        Logger.ErrLog.LogError(msg);
    }
}

[Guid("88320b41-2aaa-3481-8338-ab4a0b93df3a")]
public class TrackerPlugin : PluginBase
{
    public override Guid Id
    {
        get
        {
            // Same value as the class's Guid attribute.
            return new Guid("88320b41-2aaa-3481-8338-ab4a0b93df3a");
        }
    }

    public override string Name
    {
        get
        {
            return Localization.Strings.Tracker.Plugins.TrackerPluginName;
        }
    }

    public override void OnInitialize(IPluginHost host)
    {
        AppInfoHolder.AppInfoProp = host.GetAppInfo();
        host.RegisterAnalystClient(typeof(TrackerAnalystClient));

        // Назначаем обработчик на событие прорисовки пимпа
        var renderSupportedVisualizerGuids = new List<Guid> { new Guid("86C4DA90-11F3-4EF6-9420-8EAEB1D565A0") };
        // The listed id equals TrackerAnalystClient's Guid attribute, so the visualizer is
        // registered for the analyst client registered just above.
        host.RegisterRTVisualizer(typeof(RealTimeVisualizer), renderSupportedVisualizerGuids);
    }
}
