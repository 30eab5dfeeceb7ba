using System;
using System.Threading;
using Gardalor.ClientServer;
using Gardalor.Monitoring;

namespace Gardalor.MonitoringServer
{
    /// <summary>What a server's worker reports an event about: the server's address.</summary>
    internal class FireEventArgs : EventArgs
    {
        public FireEventArgs(string serverUrl)
        {
            ServerUrl = serverUrl;
        }

        public string ServerUrl { get; private set; }
    }

    /// <summary>
    /// Asks a watched server who it is, every global testing interval, and keeps the answer in the server's state
    /// (none while it does not answer); the monitoring plug-ins get the state. It tells when the server comes up (or
    /// comes back, or is another server than before) and when the server's configuration changes.
    /// </summary>
    internal class ServerInfoWorker
    {
        private readonly string _serverUrl;
        private Thread _thread;
        private Guid _serverId = Guid.Empty;
        private Guid _configRevId = Guid.Empty;
        private DateTime _configTimeStamp;

        public event EventHandler ConfigChangedEvent;

        public event EventHandler ServerStartedEvent;

        public ServerInfoWorker(string serverUrl)
        {
            _serverUrl = serverUrl;
        }

        public void Start()
        {
            _thread = new Thread(Work) { IsBackground = true, Name = "Server info worker: " + _serverUrl };
            _thread.Start();
        }

        private void Work()
        {
            while (true)
            {
                try
                {
                    Poll();
                }
                catch (Exception ex)
                {
                    ErrorLogger.LogException(ex, "Ошибка при опросе сервера " + _serverUrl);
                }
                Thread.Sleep(Math.Max(1, AgentMain.GlobalTestingInterval) * 1000);
            }
        }

        internal void Poll()
        {
            var info = ServerExecutor.TryExecute(new ServerInfoRequest(_serverUrl)) as ServerInfoEx;
            VideoServerState state;
            lock (AgentMain.ServerStatesLockObj)
            {
                state = AgentMain.ServerStates[_serverUrl];
                state.ServerInformation = info;
                if (info != null)
                {
                    state.ServerId = info.ServerId;
                    state.ServerName = info.ServerName;
                }
            }

            foreach (IMonitoringPlugin plugin in MonitoringServerBuilder.MonitoringPlugins)
                plugin.ProcessServerState(state);

            if (info == null)
            {
                _serverId = Guid.Empty;
                return;
            }

            if (info.ServerId != _serverId)
            {
                _serverId = info.ServerId;
                _configRevId = info.ConfigRevId;
                _configTimeStamp = info.ConfigTimeStamp;
                ServerStartedEvent?.Invoke(this, new FireEventArgs(_serverUrl));
            }
            else if (info.ConfigRevId != _configRevId || info.ConfigTimeStamp != _configTimeStamp)
            {
                _configRevId = info.ConfigRevId;
                _configTimeStamp = info.ConfigTimeStamp;
                ConfigChangedEvent?.Invoke(this, new FireEventArgs(_serverUrl));
            }
        }
    }

    /// <summary>Tells the monitoring plug-ins, every global testing interval, that a watched server is still watched.</summary>
    internal class HeartbeatWorker
    {
        private readonly string _serverUrl;

        public HeartbeatWorker(string serverUrl)
        {
            _serverUrl = serverUrl;
        }

        public void Start()
        {
            new Thread(() =>
            {
                while (true)
                {
                    foreach (IMonitoringPlugin plugin in MonitoringServerBuilder.MonitoringPlugins)
                    {
                        try
                        {
                            plugin.ProcessHeartbeat(_serverUrl);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger.LogException(ex, "Ошибка при отправке признака жизни сервера " + _serverUrl);
                        }
                    }
                    Thread.Sleep(Math.Max(1, AgentMain.GlobalTestingInterval) * 1000);
                }
            }) { IsBackground = true, Name = "Heartbeat worker: " + _serverUrl }.Start();
        }
    }

    /// <summary>The monitoring server's client side: whether the info channels it opens log for debugging.</summary>
    internal class ClientBehaviour
    {
        public bool DebugMonlog()
        {
            return DebugFlags.VerboseLogging;
        }
    }
}
