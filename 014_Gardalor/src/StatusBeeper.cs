/*
 * Turns a server status into a short beep whose pitch stands for the status, and keeps the last
 * real status between calls. SetStatus updates that state, looks up the frequency and plays a 100
 * ms tone.
 */
using System;

internal class StatusBeeper
{
    internal enum ServerStatus
    {
        Unknown,
        NotConfigured,
        Enabled,
        Error,
        ShutdownStarted
    }

    ServerStatus _currentStatus;
    const int BeepDuration = 100;

    public void SetStatus(ServerStatus status)
    {
        // Unknown, the default value, never overwrites the stored status, so passing it replays
        // the previous status's tone.
        if (status != default(ServerStatus))
            _currentStatus = status;

        int frequency = GetBeepFrequency(_currentStatus);

        // Zero means silence, which happens while the stored status is still Unknown.
        if (frequency <= 0)
            return;

        Beep(frequency, BeepDuration);
    }

    static int GetBeepFrequency(ServerStatus status)
    {
        int frequency;

        switch (status)
        {
            case ServerStatus.NotConfigured:
                frequency = 200;
                break;
            case ServerStatus.Enabled:
                frequency = 250;
                break;
            case ServerStatus.Error:
                frequency = 300;
                break;
            case ServerStatus.ShutdownStarted:
                frequency = 350;
                break;
            default:
                frequency = 0;
                break;
        }

        return frequency;
    }

    internal static void Beep(int frequency, int duration)
    {
        Console.Beep(frequency, duration);
    }
}
