/*
 * Service contract that asks a signal server, given its URL, cloud credentials and a server id,
 * for peer server connection info matching the client's connection info.
 */
using Gardalor;
using Gardalor.CloudIntegration;
using Gardalor.CloudIntegration.DataTransferObjects;
using System;
using System.Threading.Tasks;

internal interface ISignalServerConnectionCloudApiClient : IService
{
    #region Public Methods and Operators

    Task<CloudResponse<PeerServerConnectionInfoForClient>> RequestPeerServerInfo(
        string signalServerUrl,
        CloudAccountCredentials credentials,
        Guid serverId,
        PeerClientConnectionInfo clientConnectionInfo);

    #endregion
}
