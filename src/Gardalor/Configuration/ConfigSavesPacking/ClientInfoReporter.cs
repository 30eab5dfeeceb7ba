/*
 * Periodically gathers monitor information from every remote client connection and sends a
 * serialized summary, tagged with the server id, to an external service. StartReporting cancels
 * any earlier loop and starts a new one on the thread pool. Each pass asks every connection for
 * its monitor info through a blocking dispatcher call, skips clients that return null, serializes
 * the list and sends it. Errors in a pass are logged and the loop goes on; only cancellation ends
 * it. The cancellation source is the one mutable field shared between StartReporting and the loop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.ClientServer.RemoteClientControl.Processors;
using Gardalor.ConfigProviding;

namespace Gardalor.Configuration.ConfigSavesPacking
{
    internal class ClientInfoReporter
    {
        private readonly ISingleServerConfigService serverConfigService;
        private readonly IConfigStorageService configStorageService;

        private CancellationTokenSource cancellationTokenSource;
        private int reportIntervalMs = 2000;

        public ClientInfoReporter(ISingleServerConfigService serverProvidingService, IConfigStorageService storageService)
        {
            if (serverProvidingService == null)
                throw new System.ArgumentNullException("serverProvidingService");

            serverConfigService = serverProvidingService;
            configStorageService = storageService;
        }

        public void StartReporting()
        {
            var connectionProvider = new RemoteConnectionProvider(serverConfigService);

            // Cancelling the previous source stops an earlier loop at its next delay or loop
            // check, so calling this again leaves one live loop once any pass in progress
            // finishes.
            cancellationTokenSource?.Cancel();
            cancellationTokenSource = new CancellationTokenSource();
            var token = cancellationTokenSource.Token;
            Task.Run(() => ReportLoopAsync(connectionProvider, token));
        }

        private async Task ReportLoopAsync(RemoteConnectionProvider connectionProvider, CancellationToken cancellationToken)
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        await CollectAndSendAsync(connectionProvider).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        // Rethrown so cancellation reaches the outer handler and ends the loop
                        // instead of being logged as a send error.
                        throw;
                    }
                    catch (System.Exception ex)
                    {
                        LoggerProvider.LogException(ex, "Ошибка при отправке данных о клиенте на ЕХК");
                    }

                    // The wait starts after a pass ends, so passes are spaced by their run time
                    // plus 2000 ms; cancellation during the wait throws and ends the loop quietly.
                    await Task.Delay(reportIntervalMs, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Returns an already started LongRunning task, giving the blocking per-client calls their
        /// own thread instead of tying up a pool thread.
        /// </summary>
        private Task CollectAndSendAsync(RemoteConnectionProvider connectionProvider)
        {
            var res = new Task(() =>
            {
                var connections = connectionProvider.GetConnections();

                var serverId =
                    serverConfigService
                        .SingleServerConfigReader
                        .TryGetServerId();

                var clientInfos = new List<RemoteClientInfo>();

                foreach (var i in connections)
                {
                    GetMonitorInfoProcessor processor =
                        new GetMonitorInfoProcessor
                        {
                            MonitorId = i.MonitorId
                        };

                    var dispatcher =
                        new RemoteClientCommandDispatcher(serverConfigService, configStorageService);

                    // A non-null result of another type throws InvalidCastException, which the
                    // loop logs, losing that whole pass.
                    var monitorInfo =
                        (ClientMonitorInfo)dispatcher.ExecuteOnClientAndWait(
                            processor);

                    if (monitorInfo != null)
                    {
                        var r = new RemoteClientInfo(
                            monitorInfo.ActiveGridMode,
                            monitorInfo.MonitoringGridInfo,
                            i
                            );

                        clientInfos.Add(r);
                    }
                }

                var payload =
                    PayloadSerializer.Serialize(
                        (object)new ServerRemoteClientsInfo(serverId, clientInfos));

                // Only ConfigStorageException is handled here; any other exception from sending
                // goes to the loop's general handler, which logs it the same way.
                try
                {
                    serverConfigService
                        .ExternalServices
                        .GetExtServerRemoteClientsInfoService()
                        .SendRemoteClientsInfo(payload, serverId);
                }
                catch (ConfigStorageException ex)
                {
                    LoggerProvider.LogException(ex, "Ошибка при отправке данных о клиенте на ЕХК");
                }
            }, TaskCreationOptions.LongRunning);

            // A task made with its constructor stays unstarted until Start, and awaiting it would
            // never finish.
            res.Start();

            return res;
        }
    }
}
