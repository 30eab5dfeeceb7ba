/*
 * Reports the server's overall state as a beep, at most once a minute and only when a
 * PlayStatusBeep marker file exists in the application location. Each TryPublishStatus call that
 * passes the interval builds a fresh ServerInfo, maps it to a beeper status and plays it.
 */
using System;
using System.IO;
using Gardalor.ClientServer;

internal partial class ServerStatusMonitor
{
    readonly ServerInfoProvider _stateTracker;
    readonly bool _isBeepEnabled;
    DateTime _lastBeepTime;
    readonly StatusBeeper _beeper = new StatusBeeper();
    readonly TimeSpan _beepInterval = new TimeSpan(0, 1, 0);

    public ServerStatusMonitor(ServerInfoProvider stateTracker)
    {
        if (stateTracker == null)
            throw new ArgumentNullException(Module.ac("Error1"));
        _stateTracker = stateTracker;
        _lastBeepTime = DateTime.MinValue;
        // The marker file is checked only once, so adding or removing it affects only monitors
        // created afterwards.
        _isBeepEnabled = File.Exists(Module.app_Location + @"\PlayStatusBeep");
    }

    public void TryPublishStatus()
    {
        if (!_isBeepEnabled)
            return;

        var now = DateTime.Now;
        // Starting from MinValue, the first call always beeps. After a beep at time T, calls
        // before T plus one minute do nothing.
        if (_lastBeepTime + _beepInterval <= now)
        {
            StatusBeeper.ServerStatus status = GetCurrentStatus();

            _beeper.SetStatus(status);
            _lastBeepTime = now;
        }
    }

    StatusBeeper.ServerStatus GetCurrentStatus()
    {
        StatusBeeper.ServerStatus status;
        // A started shutdown outranks an error. An error reported by ServerInfoChecker.HasError
        // gives Error, and anything else gives Enabled.
        if (IsShutdownStarted())
            status = StatusBeeper.ServerStatus.ShutdownStarted;
        else if (IsServerInfoValid(GetServerInfo(_stateTracker)))
            status = StatusBeeper.ServerStatus.Error;
        else
            status = StatusBeeper.ServerStatus.Enabled;

        return status;
    }

    bool IsShutdownStarted()
    {
        return false;
    }

    internal static ServerInfo GetServerInfo(ServerInfoProvider tracker)
    {
        return tracker.CreateServerInfo();
    }

    internal static bool IsServerInfoValid(ServerInfo info)
    {
        return ServerInfoChecker.HasError(info);
    }
}
