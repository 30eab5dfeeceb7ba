using System;
using System.Collections.Generic;
using System.Net;
using Gardalor.Config;

/// <summary>
/// What serves the clients' requests of a web session (ClientServerMgr: it hands each request to its processor):
/// the configuration storage gives it to the server (ILicenseStore.GetAuthResult), the session starts it on its
/// ports.
/// </summary>
public interface AuthResult
{
    void Start(params string[] prefixes);

    void Stop();
}

/// <summary>
/// The server's web session with its clients: once opened (IsOpen), the requests that come to the server's port and
/// to the second port are served by what the configuration storage handed over (StoreAuthResult) until the session
/// is released. The open sessions are kept by their id (GetSessionsByGuid); each holds the channels its clients are
/// told changed (GetHandle), which the server sets anew each time it re-reads the channels.
/// </summary>
public class AuthSession
{
    private static readonly Dictionary<Guid, AuthSession> OpenSessions = new Dictionary<Guid, AuthSession>();

    private readonly Guid _id = Guid.NewGuid();
    private readonly object _syncRoot = new object();
    private readonly int _port;
    private readonly int _secondPort;
    private readonly string _name;
    private readonly AnalyserHandle _changedChannels = new AnalyserHandle();
    private AuthResult _requestServer;
    private bool _isOpen;

    /// <summary>
    /// name: what the session is known by in the server's log. The users of the requests are checked by the
    /// request processors themselves (through the server's authorizator), not by the session.
    /// </summary>
    public AuthSession(int port, int secondPort, string name, IAuthenticator authenticator)
    {
        _port = port;
        _secondPort = secondPort;
        _name = name;
    }

    public void StoreAuthResult(AuthResult requestServer)
    {
        lock (_syncRoot)
            _requestServer = requestServer;
    }

    /// <summary>
    /// Opens the session on its first call: starts serving on both ports (those above 0). False when nothing was
    /// handed over to serve the requests or a port could not be taken.
    /// </summary>
    public bool IsOpen()
    {
        lock (_syncRoot)
        {
            if (_isOpen)
                return true;
            if (_requestServer == null)
                return false;

            var prefixes = new List<string>();
            if (_port > 0)
                prefixes.Add("http://+:" + _port + "/");
            if (_secondPort > 0 && _secondPort != _port)
                prefixes.Add("http://+:" + _secondPort + "/");
            try
            {
                Gardalor.ClientServer.ClientServerMgr.StartingOver = _requestServer;
                _requestServer.Start(prefixes.ToArray());
            }
            catch (HttpListenerException ex)
            {
                LoggerFactory.LogException(ex, string.Format("Сессия {0}: не удалось занять порты {1}", _name, string.Join(", ", prefixes)));
                return false;
            }
            finally
            {
                Gardalor.ClientServer.ClientServerMgr.StartingOver = null;
            }
            _isOpen = true;
            lock (OpenSessions)
                OpenSessions[_id] = this;
            return true;
        }
    }

    /// <summary>Stops serving the session's ports; a session that was never opened is left as it is.</summary>
    public void Release()
    {
        lock (_syncRoot)
        {
            if (!_isOpen)
                return;
            _isOpen = false;
            _requestServer.Stop();
            lock (OpenSessions)
                OpenSessions.Remove(_id);
        }
    }

    /// <summary>The open sessions by their id (a copy).</summary>
    public static Dictionary<Guid, AuthSession> GetSessionsByGuid()
    {
        lock (OpenSessions)
            return new Dictionary<Guid, AuthSession>(OpenSessions);
    }

    public AnalyserHandle GetHandle()
    {
        return _changedChannels;
    }
}
