using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor.ClientServer.Push;

/// <summary>
/// The server end of the push links (IPluginSettings, the push subsystem push channels read from): it listens for
/// the push agents of the servers that push their channels here. A link opens with the channel id (answered true)
/// and its kind: an agent's control link (Initialization) is kept for its channel; a media link (Connecting) then
/// names the client it was asked for. A push channel's stream asks for its socket by the channel id: the agent is
/// sent "cnct" and a PushRequest with a new client id, and the media link that comes with that id is handed over.
/// </summary>
public class PushSubsystemImpl : IPluginSettings, IDisposable
{
    /// <summary>
    /// How long a stream waits for its channel's agent and then for the media link the agent was asked for.
    /// </summary>
    private const int LinkWaitMs = 10000;

    private readonly object _syncRoot = new object();
    private readonly TcpListener _listener;
    private readonly Dictionary<Guid, NetworkStream> _agentLinks = new Dictionary<Guid, NetworkStream>();
    private readonly Dictionary<Guid, Socket> _mediaLinks = new Dictionary<Guid, Socket>();
    private Thread _acceptThread;
    private volatile bool _stopped;

    public PushSubsystemImpl(IPEndPoint endPoint)
    {
        _listener = new TcpListener(endPoint);
    }

    public int Port
    {
        get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
    }

    public void Start()
    {
        _listener.Start();
        _acceptThread = new Thread(AcceptLinks) { IsBackground = true, Name = "PushSubsystem" };
        _acceptThread.Start();
    }

    /// <summary>
    /// The socket the channel's pushed stream comes on. All a channel's agent sends goes on one media link, so
    /// the stream index selects nothing.
    /// </summary>
    public Socket GetFakeDataStream(string channelId, int streamIndex)
    {
        var id = Guid.Parse(channelId);
        var clientId = Guid.NewGuid();
        NetworkStream agentLink;
        lock (_syncRoot)
        {
            if (!WaitFor(() => _agentLinks.ContainsKey(id)))
                throw new TimeoutException(string.Format("Push агент канала {0} не подключен.", id));
            agentLink = _agentLinks[id];
        }
        try
        {
            lock (agentLink)
            {
                BinarySerializer.Serialize(agentLink, "cnct");
                BinarySerializer.Serialize(agentLink, new PushRequest { Id = clientId });
            }
        }
        catch (Exception)
        {
            DropAgentLink(id, agentLink);
            throw;
        }
        lock (_syncRoot)
        {
            if (!WaitFor(() => _mediaLinks.ContainsKey(clientId)))
                throw new TimeoutException(string.Format("Push агент канала {0} не открыл передачу.", id));
            var socket = _mediaLinks[clientId];
            _mediaLinks.Remove(clientId);
            return socket;
        }
    }

    public void CleanupFakeDataStream(Socket socket)
    {
        if (socket != null)
            socket.Close();
    }

    public void Dispose()
    {
        _stopped = true;
        _listener.Stop();
        lock (_syncRoot)
        {
            foreach (var link in _agentLinks.Values)
                link.Close();
            _agentLinks.Clear();
            foreach (var socket in _mediaLinks.Values)
                socket.Close();
            _mediaLinks.Clear();
            Monitor.PulseAll(_syncRoot);
        }
    }

    private void AcceptLinks()
    {
        while (!_stopped)
        {
            Socket socket;
            try
            {
                socket = _listener.AcceptSocket();
            }
            catch (Exception ex)
            {
                if (!_stopped)
                    LoggerFactory.LogException(ex, "Ошибка при приеме push подключения");
                continue;
            }
            new Thread(() => OpenLink(socket)) { IsBackground = true }.Start();
        }
    }

    private void OpenLink(Socket socket)
    {
        try
        {
            var stream = new NetworkStream(socket, true);
            var channelId = (Guid)BinarySerializer.Deserialize5(stream);
            BinarySerializer.Serialize(stream, true);
            var kind = (ConnectionState)BinarySerializer.Deserialize5(stream);
            if (kind == ConnectionState.Initialization)
            {
                lock (_syncRoot)
                {
                    NetworkStream previous;
                    if (_agentLinks.TryGetValue(channelId, out previous))
                        previous.Close();
                    _agentLinks[channelId] = stream;
                    Monitor.PulseAll(_syncRoot);
                }
                return;
            }
            var clientId = (Guid)BinarySerializer.Deserialize5(stream);
            lock (_syncRoot)
            {
                _mediaLinks[clientId] = socket;
                Monitor.PulseAll(_syncRoot);
            }
        }
        catch (Exception ex)
        {
            socket.Close();
            LoggerFactory.LogException(ex, "Ошибка при открытии push подключения");
        }
    }

    private void DropAgentLink(Guid channelId, NetworkStream link)
    {
        lock (_syncRoot)
        {
            NetworkStream current;
            if (_agentLinks.TryGetValue(channelId, out current) && current == link)
                _agentLinks.Remove(channelId);
        }
        link.Close();
    }

    /// <summary>
    /// Waits (holding _syncRoot) until the condition holds or LinkWaitMs pass.
    /// </summary>
    private bool WaitFor(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddMilliseconds(LinkWaitMs);
        while (!condition())
        {
            var left = deadline - DateTime.UtcNow;
            if (_stopped || left <= TimeSpan.Zero)
                return false;
            Monitor.Wait(_syncRoot, left);
        }
        return true;
    }
}
