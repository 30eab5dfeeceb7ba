/*
 * Works out how a client reaches a peer's server using two cloud calls. It first asks the account
 * client which signal server serves the peer, then asks that signal server for the connection
 * details. Any status other than OK in either step aborts with SignalServerClientException.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.CloudIntegration;
using Gardalor.CloudIntegration.DataTransferObjects;

internal class PeerConnectionService : IService, IPeerConnectionService
{
    private readonly ISignalServerConnectionCloudApiClient _peerServerClient;
    private readonly CloudApiClient _accountService;

    public PeerConnectionService(ISignalServerConnectionCloudApiClient peerServerClient, CloudApiClient accountService)
    {
        _peerServerClient = peerServerClient;
        _accountService = accountService;
    }

    public async Task<PeerServerConnectionInfoForClient> GetPeerServerConnectionInfoAsync(
        CloudAccountCredentials credentials, Guid peerUniqueId, PeerClientConnectionInfo clientInformation)
    {
        CloudResponse<SignalServerInformation> signalServerInformation = await _accountService.GetSignalServerInformation(credentials, peerUniqueId);
        // Only an exact 200 OK counts as success; any other code, including other 2xx values,
        // throws before Data is read.
        if (signalServerInformation.StatusCode != HttpStatusCode.OK)
            throw new SignalServerClientException(string.Format("Error during get signal server information. Status code: {0}", signalServerInformation.StatusCode));
        // The second request is sent to the URL from the first response, so the two calls must run
        // in this order.
        string httpServerUrl = signalServerInformation.Data.ServerUrl;
        CloudResponse<PeerServerConnectionInfoForClient> result = await _peerServerClient.RequestPeerServerInfo(httpServerUrl, credentials, peerUniqueId, clientInformation);
        if (result.StatusCode != HttpStatusCode.OK)
            throw new SignalServerClientException(string.Format("Error during get server connection information. Status code: {0}", result.StatusCode));
        return result.Data;
    }
}
