using System;
using System.Collections.Generic;
using System.Linq;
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
        /// <summary>How many of the agent's last processor loads make the mean (AvgCPU).</summary>
        private const int CpuReadingsCount = 10;

        private readonly string _serverUrl;
        private Thread _thread;
        private volatile bool _stopping;
        private Guid _serverId = Guid.Empty;
        private Guid _configRevId = Guid.Empty;
        private DateTime _configTimeStamp;
        private DateTime _serverInitTime;
        private readonly PerformanceServerInfo _performance = new PerformanceServerInfo();
        private readonly Queue<int> _cpuReadings = new Queue<int>();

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

        /// <summary>Ends the polling after the current pass.</summary>
        public void Stop()
        {
            _stopping = true;
        }

        /// <summary>The server is taken as started anew at the next poll (its configuration read again).</summary>
        public void Restart()
        {
            _serverId = Guid.Empty;
        }

        private void Work()
        {
            while (!_stopping)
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
                _performance.IsAvailable = info != null;
                if (info != null)
                {
                    if (_serverInitTime != default(DateTime) && info.ServerInitTime != _serverInitTime)
                        _performance.ReloadCount++;
                    _serverInitTime = info.ServerInitTime;
                    info.PerformServerInfo = MergePerformance(info.PerformServerInfo);
                    state.ServerId = info.ServerId;
                    state.ServerName = info.ServerName;
                }
                state.ServerInformation = info;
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

        /// <summary>
        /// The machine's state the server's monitoring agent sent: its processor load and used memory, its network
        /// adapters' load, each set against the server's monitoring thresholds; the server's state shows it at once.
        /// </summary>
        internal void SetComputerInfo(SylaFen.Json.ComputerInfo computerInfo, MonitoringServerSettings settings)
        {
            lock (AgentMain.ServerStatesLockObj)
            {
                _performance.CurrentCPU = (int)Math.Round(computerInfo.Cpu);
                _performance.CurrentRAM = (int)Math.Round(computerInfo.RamMb);
                _cpuReadings.Enqueue(_performance.CurrentCPU);
                while (_cpuReadings.Count > CpuReadingsCount)
                    _cpuReadings.Dequeue();
                _performance.AvgCPU = (int)Math.Round(_cpuReadings.Average());
                var ramPercent = computerInfo.TotalRamMb > 0 ? computerInfo.RamMb / computerInfo.TotalRamMb * 100 : 0;
                _performance.IsCPUAlarm = settings != null && settings.IsAlarmCpu && _performance.CurrentCPU > settings.Alarm_cpu;
                _performance.IsRAMAlarm = settings != null && settings.IsAlarmRam && ramPercent > settings.Alarm_ram;
                _performance.NtwAdaptersList = (computerInfo.Adapters ?? new List<SylaFen.Json.NetworkAdapterInfo>())
                    .Select(adapter =>
                    {
                        var load = adapter.Max > 0 ? Math.Round(adapter.Current / adapter.Max * 100, 2) : 0;
                        return new NtwAdapterInfo
                        {
                            Name = adapter.Name,
                            Load = load,
                            IsAlarm = settings != null && settings.IsAlarmNtw && load > settings.Alarm_ntw
                        };
                    }).ToList();
                _performance.NetworkLoad = _performance.NtwAdaptersList.Count == 0 ? 0 : (int)Math.Round(_performance.NtwAdaptersList.Max(adapter => adapter.Load));
                _performance.IsNtwAlarm = _performance.NtwAdaptersList.Any(adapter => adapter.IsAlarm);
                var info = AgentMain.ServerStates[_serverUrl].ServerInformation;
                if (info != null)
                    info.PerformServerInfo = MergePerformance(info.PerformServerInfo);
            }
        }

        /// <summary>The server's own figures (its process's load) with what the monitoring server keeps of it.</summary>
        private PerformanceServerInfo MergePerformance(PerformanceServerInfo serverFigures)
        {
            var merged = serverFigures ?? new PerformanceServerInfo();
            merged.IsAvailable = _performance.IsAvailable;
            merged.ReloadCount = _performance.ReloadCount;
            merged.CurrentCPU = _performance.CurrentCPU;
            merged.CurrentRAM = _performance.CurrentRAM;
            merged.AvgCPU = _performance.AvgCPU;
            merged.NetworkLoad = _performance.NetworkLoad;
            merged.NtwAdaptersList = _performance.NtwAdaptersList;
            merged.IsCPUAlarm = _performance.IsCPUAlarm;
            merged.IsRAMAlarm = _performance.IsRAMAlarm;
            merged.IsNtwAlarm = _performance.IsNtwAlarm;
            return merged;
        }
    }

    /// <summary>Tells the monitoring plug-ins, every global testing interval, that a watched server is still watched.</summary>
    internal class HeartbeatWorker
    {
        private readonly string _serverUrl;
        private volatile bool _stopping;

        public HeartbeatWorker(string serverUrl)
        {
            _serverUrl = serverUrl;
        }

        public void Stop()
        {
            _stopping = true;
        }

        public void Start()
        {
            new Thread(() =>
            {
                while (!_stopping)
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
