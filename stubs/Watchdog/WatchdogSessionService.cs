// Stand-in for the link to the hardware watchdog board (a serial-port device that restarts the computer when the
// server stops answering): no board is attached here, so there is no watchdog session, asking for the watchdog on a
// port ends in WatchdogException, and starting or stopping the session has nothing to do.
using System.Threading.Tasks;
using Gardalor.ClientServer.Watchdog;

public class WatchdogSessionService : IUserSessionService
{
    /// <summary>The port the watchdog's session is on: none.</summary>
    public string GetSessionId()
    {
        return null;
    }

    public IWatchdogClient GetSession(string sessionKey)
    {
        throw new WatchdogException("No watchdog is attached on port " + sessionKey);
    }

    public Task StartSessionAsync()
    {
        return Task.FromResult(0);
    }

    public Task StopSessionAsync()
    {
        return Task.FromResult(0);
    }

    public void Dispose()
    {
    }
}
