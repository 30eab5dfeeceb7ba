/*
 * Initializes a plugin inside the host. It sets the GUI exception handler, creates the
 * ErrorTracker logger, stores the host's application info, and then calls the derived class's
 * RegisterComponents. After that it registers the tracker's external event types with the host.
 * isInitialized is static, so it is shared by all PluginBase subclasses, and only the first
 * completed Initialize in a process registers the events.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor.GUI;

public abstract class PluginBase : IPlugin
{
    private static bool isInitialized;

    public abstract void RegisterComponents(IPluginHost host);

    #region IPlugin Members

    public abstract Guid Id { get; }

    public abstract string Name { get; }

    public string ProductName
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        // GUI exception reports are written to the ErrorTracker log through LogException.
        GuiHelpers.SetShowExceptionHandler(new GuiHelpers.ShowExceptionHandler(LogException));
        var loggingMgr = host.GetLogManager();
        loggingMgr.CreateLogger("ErrorTracker");
        LogHolder.ErrorTracker = loggingMgr.GetLogger("ErrorTracker");

        AppInfoHolder.AppInfo = host.GetAppInfo();

        // This runs on every call. Only the event registration below is guarded by the flag.
        RegisterComponents(host);
        //init once per process
        if (isInitialized) return;

        host.RegisterExternalEvent(typeof(SmoothTrackEvent));
        host.RegisterExternalEvent(typeof(TrackElementEvent));
        host.RegisterExternalEvent(typeof(TrackElementExEvent));
        host.RegisterExternalEvent(typeof(TrackMoLinkEvent));
        host.RegisterExternalEvent(typeof(TrackResolveEvent));
        host.RegisterExternalEvent(typeof(TrackAlertEvent));
        host.RegisterExternalEvent(typeof(TrackAlertSaveableEvent));
        host.RegisterExternalEvent(typeof(TrackAlertZonesUpdateEvent));
        host.RegisterExternalEvent(typeof(TrackAlertZoneElementEvent));
        host.RegisterExternalEvent(typeof(Gardalor.Analysis.TrackerNS.NewFrameProcessedEvent));

        // If any registration throws, the flag stays false, and the next Initialize tries all ten
        // again.
        isInitialized = true;
    }
    #endregion

    private void LogException(string message)
    {
        LogHolder.ErrorTracker.LogError(message);
    }
}
