// Stand-in for the platform daemon's service registration (the separate program the server's licence start waits
// for): the names its Windows service is installed under. No daemon is installed here, so asking for the state of
// that service ends in DaemonNotFoundException, which the server's start logs and goes on past.
public partial class DaemonConnectionInfo
{
    private static readonly DaemonSettings DaemonServiceSettings = new DaemonSettings("GalsaVelDaemon", "GalsaVel daemon", "GalsaVel platform daemon");

    /// <summary>The platform daemon's service names.</summary>
    public DaemonSettings GetServiceSettings()
    {
        return DaemonServiceSettings;
    }
}
