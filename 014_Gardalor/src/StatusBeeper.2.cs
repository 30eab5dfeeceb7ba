/*
 * Beeps the console at a pitch chosen by the last known server status, and Unknown keeps the
 * previous one.
 */
using System;

internal class StatusBeeper
{
    private ServerStatus _status;

    public void SetStatus(ServerStatus newStatus)
    {
        const int defaultDelay = 100;

        if (newStatus != ServerStatus.Unknown)
            _status = newStatus;

        // Passed to Console.Beep as the frequency in hertz, while defaultDelay is the duration in
        // milliseconds.
        var delayMs = GetNotificationDelayMs(_status);
        // Until a known status arrives, _status stays Unknown, which maps to 0, so nothing sounds.
        if (delayMs <= 0)
            return;

        Console.Beep(delayMs, defaultDelay);
    }

    private static int GetNotificationDelayMs(ServerStatus status)
    {
        switch (status)
        {
            case ServerStatus.NotConfigured: return 200;
            case ServerStatus.Enabled: return 250;
            case ServerStatus.Error: return 300;
            case ServerStatus.ShutdownStarted: return 350;
            default: return 0;
        }
    }

    internal enum ServerStatus
    {
        Unknown,
        NotConfigured,
        Enabled,
        Error,
        ShutdownStarted
    }
}
