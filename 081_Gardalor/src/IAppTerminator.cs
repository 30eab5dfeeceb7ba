using System;

/// <summary>
/// Ends or restarts the running program, as the request processors ask (ApplicationTerminator, the run's terminator):
/// a code of 12 tells that the program is ended to be started again.
/// </summary>
public interface IAppTerminator
{
    void Terminate(int code, string message);

    void TerminateApplication(int code, string message);

    void TerminateGalsaVel(int code, string message);

    /// <summary>Runs the action (a shutdown or restart of the computer) once the program's settings are saved.</summary>
    void SaveSettingsBeforeQuit(Action action);

    /// <summary>Ends the program and starts it again.</summary>
    void RestartApplication(RestartReason reason, string message);
}

/// <summary>Why the program is restarted.</summary>
public enum RestartReason
{
    RebootToUnblockServerByRequest
}
