/*
 * Holds the latest server and computer monitoring info and combines them into a WorkstationInfo on
 * request, with every read and write under one lock. Either value stays null until its setter is
 * first called.
 */
using SylaFen.Json;
using System;
using System.Net.NetworkInformation;
using Gardalor.Monitoring;

class MonitoringState
{
    ServerMonitoringInfo _serverInfo = null;
    ComputerInfo _computerInfo = null;

    readonly object _sync = new object();

    public WorkstationInfo BuildWorkstationInfo(Guid serverId, string serverName, string serverUrl)
    {
        lock (_sync)
        {
            // The stored references are returned as they are, not copied, and TimeUtc is always
            // DateTime.MinValue.
            return new WorkstationInfo
            {
                ServerId = serverId,
                ComputerInfo = this._computerInfo,
                ServerInfo = this._serverInfo,
                ServerName = serverName,
                ServerUrl = serverUrl,
                TimeUtc = DateTime.MinValue
            };
        }
    }

    public void SetServerInfo(ServerMonitoringInfo serverInfo)
    {
        lock (_sync)
        {
            this._serverInfo = serverInfo;
        }
    }

    public void SetComputerInfo(ComputerInfo computerInfo)
    {
        lock (_sync)
        {
            this._computerInfo = computerInfo;
        }
    }
}
