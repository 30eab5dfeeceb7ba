/*
 * Keeps a signal server link and its peer connections in step with the cloud settings.
 * UpdatePeerToPeerSettingsAsync pushes system information first. It then either drops the link and
 * every peer, when peer-to-peer is disabled, or links again, when not yet connected or when the
 * system id has changed. A Disconnected event from the session service starts a background loop
 * that retries every 60 seconds. That loop is cancelled by StopPeerToPeerAsync or by a disabling
 * update. The connected and enabled flags are shared by all these paths.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Gardalor.CloudIntegration.PeerToPeer;
using CloudIntegration.PeerToPeer.SignalServerIntegration.Exceptions;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Util;
using Gardalor.Util.NLogWrapper;
using Gardalor.Util.TaskUtility;
using JetBrains.Annotations;
using PeerToPeerSettings = Gardalor.CloudIntegration.PeerToPeerSettings;

namespace Gardalor.CloudIntegration.Services
{
    [UsedImplicitly]
    class PeerToPeerManager : IService, IArchiveRegistry
    {
        private readonly ICloudSessionService _signalServerConnection;
        private readonly ISingleServerConfigReader _singleServerConfigReader;
        private readonly CloudSystemInformationUpdater _cloudSystemInformationUpdater;
        private readonly IMobileRegistry _peerServer;

        /// <summary>
        /// Starts as a fresh instance so the first update has earlier settings to compare with, and
        /// so a reconnect has settings to read.
        /// </summary>
        private CloudSettings _cloudSettings = new CloudSettings(); 
        private bool _isPeerToPeerEnabled;
        private bool _isSignalServerConnected;
        /// <summary>
        /// Belongs to the update call in progress; the next update cancels it, which stops that
        /// call's connect loop.
        /// </summary>
        private System.Threading.CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Cancels the background reconnect loop started after a disconnect.
        /// </summary>
        private System.Threading.CancellationTokenSource _connectToSignalServerTokenSource;

        public PeerToPeerManager(ICloudSessionService signalServerConnection,
            ISingleServerConfigReader singleServerConfigReader, CloudSystemInformationUpdater cloudSystemInformationUpdater,
            IMobileRegistry peerServer)
        {
            _signalServerConnection = signalServerConnection;
            _singleServerConfigReader = singleServerConfigReader;
            _cloudSystemInformationUpdater = cloudSystemInformationUpdater;
            _peerServer = peerServer;

            _signalServerConnection.Disconnected += OnSignalServerConnectionFailed;
        }

        public async Task UpdatePeerToPeerSettingsAsync([NotNull] CommonConfig config)
        {
            try
            {
                // Cancelling first means an older update still retrying cannot link with outdated
                // credentials.
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = new System.Threading.CancellationTokenSource();

                await _cloudSystemInformationUpdater.UpdateSystemInformationAsync(config, _cloudSettings, _cancellationTokenSource.Token);

                // Must run before the assignment below replaces the old settings. For example, old
                // id 5 and new id 7 forces a relink even while connected.
                bool needUpdateConnection = _cloudSettings.PeerToPeerSettings.SystemId != config.CloudSettings.PeerToPeerSettings.SystemId;

                _cloudSettings = config.CloudSettings;

                if (!config.CloudSettings.PeerToPeerSettings.IsPeerToPeerEnabled)
                {
                    // Stops any reconnect loop before disconnecting, so it cannot link again right
                    // afterwards.
                    _connectToSignalServerTokenSource?.Cancel();

                    await DisconnectFromSignalServerAsync();

                    _peerServer.DisconnectAll(PeerCloseStatusCode.None);
                }
                else if (!_isSignalServerConnected || needUpdateConnection)
                {
                    var cloudAccountCredentials = config.CloudSettings.CloudAccountCredentials;

                    var systemId = config.CloudSettings.PeerToPeerSettings.SystemId;

                    var serverId = _singleServerConfigReader.TryGetServerId();

                    // Retries every 10 seconds until it succeeds. If a newer update cancels it,
                    // Task.Delay throws, and the catch below logs that.
                    await ConnectToSignalServerAsync(cloudAccountCredentials, systemId, serverId, 10,
                            _cancellationTokenSource.Token);

                    _isPeerToPeerEnabled = true;

                    // The source is disposed here only after a successful connect; on the other
                    // paths it stays until the next update replaces it.
                    _cancellationTokenSource.Dispose();
                    _cancellationTokenSource = null;
                }
            }
            catch (Exception ex)
            {
                Loggers.PeerToPeerLogger.LogException(ex, "Error during update peer to peer settings");
            }
        }

        public async Task StopPeerToPeerAsync()
        {
            try
            {
                _connectToSignalServerTokenSource?.Cancel();

                // The flag is set only after a successful connect in the update path, so a stop
                // before that only cancels the reconnect loop.
                if (_isPeerToPeerEnabled)
                {
                    await DisconnectFromSignalServerAsync();

                    _peerServer.DisconnectAll(PeerCloseStatusCode.None);

                    _isPeerToPeerEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Loggers.PeerToPeerLogger.LogException(ex, "Error during stop peer to peer");
            }
        }

        private void OnSignalServerConnectionFailed()
        {
            // Each disconnect replaces the token source, so at most one reconnect loop started
            // here keeps running.
            _connectToSignalServerTokenSource?.Cancel();
            _connectToSignalServerTokenSource?.Dispose();
            _connectToSignalServerTokenSource = new System.Threading.CancellationTokenSource();

            // Reads the settings from the latest update, so the retry uses the same account and
            // system id.
            CloudAccountCredentials cloudAccountCredentials = _cloudSettings.CloudAccountCredentials;
            int systemId = _cloudSettings.PeerToPeerSettings.SystemId;
            Guid serverId = _singleServerConfigReader.TryGetServerId();

            TaskLauncher.LaunchTask(() => ConnectToSignalServerAsync(cloudAccountCredentials, systemId, serverId, 60,
                    _connectToSignalServerTokenSource.Token),
                "Exception during task execution");
        }

        private async Task ConnectToSignalServerAsync(CloudAccountCredentials cloudAccountCredentials,
            int systemId, Guid serverId, int secondsDelay,
            CancellationToken cancellationToken)
        {
            // Only SignalServerConnectionException is retried; any other exception leaves the loop
            // and reaches the caller.
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Drops an existing session before linking, so a changed system id does not
                    // stack sessions.
                    if (_isSignalServerConnected)
                    {
                        await DisconnectFromSignalServerAsync();
                    }

                    await _signalServerConnection.LinkCloudAccountAsync(cloudAccountCredentials, systemId, serverId);

                    Loggers.PeerToPeerLogger.LogInfo("Connection to signal server done successfully");
                    _isSignalServerConnected = true;
                    break;
                }
                catch (SignalServerConnectionException ex)
                {
                    Loggers.PeerToPeerLogger.LogException(ex, "Error during connect to signal server.");

                    if (ex.InnerException != null)
                    {
                        Loggers.PeerToPeerLogger.LogException(ex.InnerException, "Inner exception in error connect to signal server");
                    }
                }

                // Reached only after a failure, because success breaks out first; cancellation
                // during the wait throws instead of looping.
                await Task.Delay(secondsDelay * 1000, cancellationToken);
            }
        }

        private async Task DisconnectFromSignalServerAsync()
        {
            if (_isSignalServerConnected)
            {
                // Disconnecting is done by refreshing the session; the flag is cleared only once
                // that call completes without throwing.
                await _signalServerConnection.RefreshSessionAsync();

                Loggers.PeerToPeerLogger.LogInfo("Disconnect from signal server done successfully");
                _isSignalServerConnected = false;
            }
        }
    }
}
