using System;
using System.Net;
using System.Threading;

/// <summary>
/// 006 PtzController9 names it. The request of a continuous PTZ move, the camera's login and the commands the move
/// sends; the controller swaps the commands under CriticalSection while the loop
/// (HttpDeviceHelper.GetRequestByHTTPWebRequestAsync) sends them again and again.
/// </summary>
public class PresetRequest
{
    public readonly object CriticalSection = new object();
    public string[] currentCommandStaking;
    private readonly NetworkCredential _credential;
    private readonly object _sending = new object();

    public PresetRequest(NetworkCredential credential, string[] commands)
    {
        _credential = credential;
        currentCommandStaking = commands;
    }

    /// <summary>
    /// Sends the current commands (the null ones skipped) now and then every intervalMs until the returned worker is
    /// disposed; a tick that comes while the last is still sending is skipped, a failed request waits for the next tick.
    /// </summary>
    internal IDisposable StartLoop(int intervalMs)
    {
        return new Timer(state => SendCurrent(), null, 0, intervalMs);
    }

    private void SendCurrent()
    {
        if (!Monitor.TryEnter(_sending))
            return;
        try
        {
            string[] commands;
            lock (CriticalSection)
                commands = currentCommandStaking;
            foreach (string url in commands)
                if (url != null)
                    HttpDeviceHelper.SendRequest(_credential, url);
        }
        catch (Exception)
        {
        }
        finally
        {
            Monitor.Exit(_sending);
        }
    }
}
