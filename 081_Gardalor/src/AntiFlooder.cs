using System;
using System.Collections.Generic;

/// <summary>
/// Guards the RTSP server against password guessing: a remote host with too many failed authorizations in a row is
/// refused for a while. One instance is shared by every connection the server accepts.
/// </summary>
internal class AntiFlooder
{
    const int MaxFailedAuthorizations = 10;
    static readonly TimeSpan BanTime = TimeSpan.FromMinutes(1);

    readonly Dictionary<string, int> _failures = new Dictionary<string, int>();
    readonly Dictionary<string, DateTime> _bannedUntil = new Dictionary<string, DateTime>();
    readonly object _syncRoot = new object();

    public bool IsBanned(string remoteEndPoint)
    {
        var host = GetHost(remoteEndPoint);
        lock (_syncRoot)
        {
            DateTime until;
            if (!_bannedUntil.TryGetValue(host, out until))
                return false;
            if (DateTime.UtcNow < until)
                return true;
            _bannedUntil.Remove(host);
            return false;
        }
    }

    public void RegisterFailedAuthorization(string remoteEndPoint)
    {
        var host = GetHost(remoteEndPoint);
        lock (_syncRoot)
        {
            int count;
            _failures.TryGetValue(host, out count);
            count++;
            if (count >= MaxFailedAuthorizations)
            {
                _bannedUntil[host] = DateTime.UtcNow + BanTime;
                count = 0;
            }
            _failures[host] = count;
        }
    }

    /// <summary>
    /// Each connection comes from a new port, so the host part of "host:port" is what is counted.
    /// </summary>
    static string GetHost(string remoteEndPoint)
    {
        if (string.IsNullOrEmpty(remoteEndPoint))
            return string.Empty;
        var index = remoteEndPoint.LastIndexOf(':');
        return index > 0 ? remoteEndPoint.Substring(0, index) : remoteEndPoint;
    }
}
