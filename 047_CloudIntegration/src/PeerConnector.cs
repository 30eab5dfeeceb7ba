/*
 * Builds a peer-to-peer connection on a LiteNetLib NetManager that uses an XOR encryption layer
 * keyed from the encryption info, punches NAT through the handshaker on that manager's socket, and
 * wraps the punched endpoints in a PeerToPeerConnection. The connection is returned at once, and
 * the actual connect runs later as a background task, optionally after a delay. If the handshake
 * throws or reports disabled settings, the manager is stopped before the error reaches the caller.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.CloudIntegration.DataTransferObjects;
using Gardalor.Util.TaskUtility;
using LiteNetLib;
using LiteNetLib.Layers;

internal class PeerConnector : IService, IGisRegistry {
    private readonly ISocketHandshaker _socketHandshaker;
    private readonly IBytesMemoryManager _bytesMemoryManager;

    public PeerConnector(ISocketHandshaker socketHandshaker) {
        this._socketHandshaker = socketHandshaker;
        // One memory manager is shared by every encryptor this connector creates.
        this._bytesMemoryManager = BytesMemoryManagerFactory.Create(0x1000000L, 524288);
    }

    public async Task<IPeerConnection> ConnectPeerAsync(
        IPEndPoint internalEndPoint,
        IPEndPoint externalEndPoint,
        EncryptionInfo encryptionInfo,
        ServerConnectionDelayInfo delayInfo) {
        var listener = new EventBasedNetListener();
        var encryptLayer = new XorEncryptLayer(encryptionInfo.Key);
        var netManager = new NetManager(listener, encryptLayer);
        netManager.Start();
        Loggers.PeerToPeerLogger.LogDebug(
            $"Start punch NAT for client {externalEndPoint} {internalEndPoint}");

        // The handshake runs on the manager's own socket, so a throw must stop the manager or its
        // socket stays open with no owner.
        var settings = await StopOnFailureAsync(netManager, () => this._socketHandshaker
            .PerformHandshake(netManager.Socket));
        // Disabled settings mean the punch failed; the caller gets no connection to dispose, so
        // the manager is stopped here.
        if (!settings.Enabled) {
            netManager.Stop();
            throw new NatPunchFailedException(
                "Failed punch nat for " +
                $"clientInternalEndPoint={internalEndPoint}," +
                $"clientExternalEndPoint={externalEndPoint}");
        }

        Loggers.PeerToPeerLogger.LogDebug(
            $"NAT for client {externalEndPoint} {internalEndPoint} punched." +
            $"Result: {settings.LocalEndPoint} {settings.RemoteEndPoint}");

        var channelPool = new ChannelPool(2000);
        var encryptor = new XorEncrypt(this._bytesMemoryManager, encryptionInfo.EncryptionSalt);

        PeerToPeerConnection connection = new PeerToPeerConnection(
            netManager,
            listener,
            channelPool,
            encryptor,
            settings.RemoteEndPoint,
            settings.LocalEndPoint);

        // Not awaited, so the returned connection may not be connected yet; failures only reach
        // TaskLauncher with this message.
        TaskLauncher.LaunchTask(
            () => this.ConnectAfterPunchAsync(connection, internalEndPoint, externalEndPoint, delayInfo),
            "Exception during task execution");
        return connection;
    }

    /// <summary>
    /// Rethrows with the original stack after stopping the manager; success passes the result
    /// through unchanged.
    /// </summary>
    private static async Task<T> StopOnFailureAsync<T>(NetManager netManager, Func<Task<T>> action) {
        try {
            return await action();
        } catch {
            netManager.Stop();
            throw;
        }
    }

    private async Task ConnectAfterPunchAsync(
        IPeerConnection connection,
        IPEndPoint internalEndPoint,
        IPEndPoint externalEndPoint,
        ServerConnectionDelayInfo delayInfo) {
        Loggers.PeerToPeerLogger.LogDebug($"Start connect peer for client {externalEndPoint} {internalEndPoint}");
        // For example, with a delay of 500 ms, Connect starts about half a second after the punch.
        if (delayInfo.IsNeedDelayServerConnection) {
            await Task.Delay(delayInfo.DelayServerConnectionMs);
        }

        connection.Connect(internalEndPoint, externalEndPoint);
        Loggers.PeerToPeerLogger.LogDebug($"Connection started for peer {externalEndPoint} {internalEndPoint}");
    }
}
