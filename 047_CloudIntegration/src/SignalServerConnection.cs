/*
 * Keeps a WebSocket link to a signal server and answers its requests by creating peer connections.
 * LinkCloudAccountAsync asks the cloud API for the signal server address, replaces any earlier
 * connection, attaches the close and receive handlers, then connects. Each received message is
 * handled on a launched task: it is read as a SignalServerRequest, a peer is connected through the
 * registry using the client's endpoints, and a SignalServerResponse with the peer's endpoints is
 * sent back. The close status decides between doing nothing, dropping all peers or raising
 * Disconnected, and RefreshSessionAsync closes and disposes the current connection.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

using Gardalor;
using Gardalor.CloudIntegration;
using Gardalor.CloudIntegration.DataTransferObjects;
using Gardalor.CloudIntegration.PeerToPeer;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Util.TaskUtility;

using CloudIntegration.PeerToPeer.SignalServerIntegration.Dto;
using CloudIntegration.PeerToPeer.SignalServerIntegration.Exceptions;

using Common;
using Common.Logging;

internal class SignalServerConnection : IService, ICloudSessionService
{
    /// <summary>
    /// Used only to look up the signal server address for the given credentials and server id.
    /// </summary>
    private readonly CloudApiClient _cloudApiClient;
    /// <summary>
    /// Creates a peer for each signal server request and drops every peer when the cloud
    /// credentials are rejected.
    /// </summary>
    private readonly IMobileRegistry _peerServer;

    /// <summary>
    /// Null until the first LinkCloudAccountAsync call; each later call swaps in a new instance.
    /// </summary>
    private WebSocketSignalClient _connection;

    public SignalServerConnection(CloudApiClient cloudApiClient, IMobileRegistry peerServer)
    {
        _cloudApiClient = cloudApiClient;
        _peerServer = peerServer;
    }

    public event Action Disconnected;

    /// <summary>
    /// Throws SignalServerConnectionException when the cloud lookup does not return 200 OK or the
    /// socket fails to connect. Each call disposes the earlier _connection before replacing it.
    /// </summary>
    public async Task LinkCloudAccountAsync(CloudAccountCredentials credentials, int timeout, Guid serverId)
    {
        CloudResponse<SignalServerInformation> signalServerInformation = await _cloudApiClient.GetSignalServerAsync(
            credentials,
            timeout,
            serverId);

        if (signalServerInformation.StatusCode != HttpStatusCode.OK)
        {
            throw new SignalServerConnectionException(
                "Error during receive signal server url. " +
                $"Status code: {signalServerInformation.StatusCode}");
        }

        // The base URL from the cloud response gets the path /videoServerWs with the server id as
        // the ServerId query parameter.
        string signalServerUrl = $"{signalServerInformation.Data.ServerUrl}/videoServerWs?ServerId={serverId}";

        _connection?.Dispose();
        _connection = new WebSocketSignalClient(
            signalServerUrl,
            credentials.UserEmail,
            credentials.Password,
            10u);

        // Both handlers are attached before ConnectAsync so they are in place as soon as the
        // socket opens.
        _connection.SetOnConnectionClosedHandler(OnConnectionClosed);
        _connection.SetOnReceivedHandler(OnReceived);

        try
        {
            await _connection.ConnectAsync();
        }
        catch (ClientWebSocketUnsupportedException e)
        {
            _connection.Dispose();
            throw new SignalServerConnectionException(
                $"Client webSockets unsupported on OS version: {Environment.OSVersion.Version}",
                e);
        }
        catch (Exception e)
        {
            _connection.Dispose();
            throw new SignalServerConnectionException(
                $"Error during connect to signal server with address {signalServerUrl}",
                e);
        }
    }

    /// <summary>
    /// Only statuses other than ProtocolError and InvalidCloudUserCredentials raise Disconnected;
    /// rejected credentials instead drop all peers, and a protocol error is only logged.
    /// </summary>
    private void OnConnectionClosed(WebSocketCloseStatusExtension closeStatus)
    {
        Loggers.PeerToPeerLogger.LogInfo($"SignalServerConnection closed with close status {closeStatus.ToString()}");

        switch (closeStatus)
        {
            case WebSocketCloseStatusExtension.ProtocolError:
            {
                break;
            }
            case WebSocketCloseStatusExtension.InvalidCloudUserCredentials:
            {
                _peerServer.DisconnectAll(PeerCloseStatusCode.Disconnected);
                break;
            }
            default:
            {
                Disconnected?.Invoke();
                break;
            }
        }
    }

    /// <summary>
    /// Wraps a failed close in SignalServerConnectionException, while the finally disposes the
    /// connection whether the close succeeded or threw; no new connection is opened here.
    /// </summary>
    public async Task RefreshSessionAsync()
    {
        try
        {
            await _connection.CloseConnectionAsync();
        }
        catch (Exception e)
        {
            throw new SignalServerConnectionException("Error during disconnect from signal server with address",
                e);
        }
        finally
        {
            _connection.Dispose();
        }
    }

    /// <summary>
    /// Decodes the message as UTF-8 JSON, creates a peer from the client's data, and replies with
    /// that peer's addresses.
    /// </summary>
    private async Task SendResponseToCloudClient(byte[] dataFromClient)
    {
        string data = Encoding.UTF8.GetString(dataFromClient);

        Loggers.PeerToPeerLogger.LogDebug("Received request for create peer from client");

        var signalServerRequest = JsonHelper.Deserialize<SignalServerRequest>(data);

        PeerClientConnectionInfoForServer infoForServer = signalServerRequest.InfoForServer;
        PeerClientConnectionInfo clientConnectionInfo = infoForServer.ClientConnectionInfo;

        IPEndPoint clientInternalEndpoint = clientConnectionInfo.ClientInternalAddress.GetEndPoint();
        IPEndPoint clientExternalEndpoint = clientConnectionInfo.ClientExternalAddress.GetEndPoint();

        Loggers.PeerToPeerLogger.LogDebug($"Start create Peer for client {clientExternalEndpoint} {clientInternalEndpoint}");

        // The peer gets both client endpoints plus the encryption and connection delay info
        // carried in the request.
        IPeerConnection peer = await _peerServer.ConnectPeerAsync(
            clientInternalEndpoint,
            clientExternalEndpoint,
            infoForServer.EncryptionInfo,
            clientConnectionInfo.ServerConnectionDelayInfo);

        Loggers.PeerToPeerLogger.LogDebug($"Peer created {peer.ExternalEndPoint} {peer.InternalEndPoint}");

        // The request's id is copied so the reply can be matched to the request it answers.
        var response = new SignalServerResponse { RequestId = signalServerRequest.RequestId };

        response.ServerInfo = new PeerServerConnectionInfo
        {
            ServerExternalAddress = new AddressInfo(peer.ExternalEndPoint),
            ServerInternalAddress = new AddressInfo(peer.InternalEndPoint)
        };

        Loggers.PeerToPeerLogger.LogDebug($"Send response for client with server info {peer.ExternalEndPoint} {peer.InternalEndPoint}");

        string serializedResponse = JsonHelper.Serialize(response);

        // The JSON text goes out through SendBinaryAsync on the current connection.
        await _connection.SendBinaryAsync(serializedResponse);
    }

    /// <summary>
    /// Runs the handling as a launched task so the receive callback does not wait for the peer to
    /// be created.
    /// </summary>
    private void OnReceived(byte[] dataFromClient)
    {
        TaskLauncher.LaunchTask(
            () => SendResponseToCloudClient(dataFromClient),
            "Exception during task execution");
    }
}
