/*
 * Finds a socket's public UDP end point by querying a STUN server whose host and port come from
 * the scenario registry. PerformHandshake starts four worker tasks that query over the same socket
 * and returns the first enabled result, using a shared token to tell the other workers to stop. If
 * the registry call is not OK or every worker gives up, the result is
 * PeerConnectionSettings.Disabled.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.CloudIntegration;
using Gardalor.CloudIntegration.DataTransferObjects;
using Gardalor.Util.TaskUtility;
using LiteNetLib;
using LumiSoft.Net.STUN.Client;

internal class StunEndPointDiscoverer : IService, ISocketHandshaker
{
    #region Fields

    #region Private Fields

    private const int _ParallelSockets = 4;

    /// <summary>
    /// The pause in milliseconds after every query attempt, whether it succeeds or fails; ten
    /// attempts keep a worker busy for at least about three seconds.
    /// </summary>
    private const int _WaitingTime = 300;

    private readonly IScenarioRegistry _accountService;

    #endregion Private Fields

    #endregion

    #region CTOR

    public StunEndPointDiscoverer(IScenarioRegistry accountService)
    {
        _accountService = accountService;
    }

    #endregion

    #region Public Methods and Operators

    public async Task<PeerConnectionSettings> PerformHandshake(Socket socket)
    {
        CloudResponse<StunServerInformation> response = await _accountService.GetStunServerInformationAsync();
        if (response.StatusCode != HttpStatusCode.OK)
            return PeerConnectionSettings.Disabled;
        StunServerInformation stunServerInfo = response.Data;

        string host = stunServerInfo.Host;
        int port = stunServerInfo.Port;
        var tasks = new List<Task<PeerConnectionSettings>>();
        var cancelSource = new CancellationTokenSource();
        CancellationToken ct = cancelSource.Token;

        for (int i = 0; i < _ParallelSockets; i++)
        {
            Task<PeerConnectionSettings> task = TaskLauncher.RunLongRunningTaskAsync(() => GetStunServerInfo(socket, host, port, ct));
            tasks.Add(task);
        }

        // Each task is removed once it finishes, so a disabled result sends the loop back to wait
        // on the workers still running; the loop ends when one result is enabled or all workers
        // are done.
        while (tasks.Count > 0)
        {
            Task<PeerConnectionSettings> info = await Task.WhenAny(tasks);
            tasks.Remove(info);
            PeerConnectionSettings response_info = await info;
            if (response_info.Enabled)
            {
                // The other workers see the cancellation at their next loop check, but a query
                // already in progress still runs to completion.
                cancelSource.Cancel();
                cancelSource.Dispose();
                return response_info;
            }
        }
        cancelSource.Dispose();
        return PeerConnectionSettings.Disabled;
    }

    #endregion Public Methods and Operators

    #region Methods

    #region Private Methods

    /// <summary>
    /// Makes up to ten queries. A blocked-UDP result or any exception counts as a failed attempt
    /// and is retried. The first other result is returned as enabled settings.
    /// </summary>
    private PeerConnectionSettings GetStunServerInfo(Socket socket, string host, int port, CancellationToken ct)
    {
        int index = 0;
        while (index < 10 && !ct.IsCancellationRequested)
        {
            index++;
            try
            {
                STUN_Result stunResult = STUN_Client.Query(host, port, socket);
                if (stunResult.NetType == STUN_NetType.UdpBlocked)
                    continue;
                return new PeerConnectionSettings { Enabled = true, LocalEndPoint = stunResult.PublicEndPoint, RemoteEndPoint = GetLocalEndPoint(socket) };
            }
            catch (Exception)
            {
                continue;
            }
            finally
            {
                // This runs on success too, so every return from the try block is delayed by the
                // wait.
                Thread.Sleep(_WaitingTime);
            }
        }
        return PeerConnectionSettings.Disabled;
    }

    /// <summary>
    /// Combines the machine's IPv4 LAN address with the port the socket is bound to; an unbound
    /// socket has a null LocalEndPoint, and reading its Port then throws.
    /// </summary>
    private static IPEndPoint GetLocalEndPoint(Socket socket)
    {
        string localIp = NetUtils.GetLocalIp(LocalAddrType.IPv4);
        var localEndPoint = (IPEndPoint)socket.LocalEndPoint;
        return NetUtils.MakeEndPoint(localIp, localEndPoint.Port);
    }

    #endregion Private Methods

    #endregion
}
