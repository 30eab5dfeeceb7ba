using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Gardalor;

/// <summary>
/// Which servers' local addresses cannot be reached (the analytics connectors' servers' URL availability monitor):
/// a client on a server's external address has the local one watched and is told when it answers again.
/// </summary>
public interface IClientHost
{
    bool IsLocalUrlUnavailable(string localUrl);

    void StartLocalUrlMonitoring(string localUrl);

    void RegisterLocalUrlChangedAction(Action<string> action);

    void UnregisterLocalUrlChangedAction(Action<string> action);
}

/// <summary>
/// Watches local server addresses: a watched address is tried (a TCP connection to its host and port) every
/// <see cref="ProbeIntervalMs"/> ms; while it does not answer it is unavailable, and once it answers it is available
/// again, no longer watched, and the registered actions are told its URL.
/// </summary>
public class ServersUrlAvailabilityMonitor : IClientHost, IService, IDisposable
{
    public const int ProbeIntervalMs = 10000;
    private readonly ConcurrentDictionary<string, Timer> _watched = new ConcurrentDictionary<string, Timer>();
    private readonly ConcurrentDictionary<string, bool> _unavailable = new ConcurrentDictionary<string, bool>();
    private readonly List<Action<string>> _actions = new List<Action<string>>();

    public bool IsLocalUrlUnavailable(string localUrl)
    {
        return !string.IsNullOrEmpty(localUrl) && _unavailable.ContainsKey(localUrl);
    }

    public void StartLocalUrlMonitoring(string localUrl)
    {
        if (string.IsNullOrEmpty(localUrl))
            return;
        _watched.GetOrAdd(localUrl, url => new Timer(_ => Probe(url), null, 0, ProbeIntervalMs));
    }

    public void RegisterLocalUrlChangedAction(Action<string> action)
    {
        lock (_actions)
            if (!_actions.Contains(action))
                _actions.Add(action);
    }

    public void UnregisterLocalUrlChangedAction(Action<string> action)
    {
        lock (_actions)
            _actions.Remove(action);
    }

    public void Dispose()
    {
        foreach (var url in _watched.Keys)
            if (_watched.TryRemove(url, out var timer))
                timer.Dispose();
    }

    private void Probe(string url)
    {
        bool answers;
        try
        {
            var uri = new Uri(url);
            using (var client = new TcpClient())
                answers = client.ConnectAsync(uri.Host, uri.Port).Wait(5000) && client.Connected;
        }
        catch (Exception)
        {
            answers = false;
        }
        if (!answers)
        {
            _unavailable[url] = true;
            return;
        }
        _unavailable.TryRemove(url, out _);
        if (!_watched.TryRemove(url, out var timer))
            return;
        timer.Dispose();
        Action<string>[] actions;
        lock (_actions)
            actions = _actions.ToArray();
        foreach (var action in actions)
            action(url);
    }
}
