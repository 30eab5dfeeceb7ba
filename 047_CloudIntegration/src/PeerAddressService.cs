/*
 * Fetches from the cloud API the connection details a peer client needs for a given server, by
 * POSTing the client's own connection info through the injected request executor.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.CloudIntegration;
using Gardalor.CloudIntegration.DataTransferObjects;

#region HttpCommands

public class PeerAddressService : IService, ISignalServerConnectionCloudApiClient
{
    private readonly ICloudRequestExecutor _requestExecutor;

    public PeerAddressService(ICloudRequestExecutor requestExecutor)
    {
        _requestExecutor = requestExecutor;
    }

    public async Task<CloudResponse<PeerServerConnectionInfoForClient>> RequestPeerServerInfo(
        string baseUrl,
        CloudAccountCredentials credentials,
        Guid serverId,
        PeerClientConnectionInfo clientInfo)
    {
        // The Guid is written in its default hyphenated form, and a trailing slash on baseUrl
        // would produce a double slash.
        var url =
            $"{baseUrl}/api/v1/server/{serverId}/externalAddress";
        // Passing CancellationToken.None means callers cannot cancel this request.
        return await _requestExecutor.ExecuteRequestAsync<PeerServerConnectionInfoForClient>(
                   credentials,
                   url,
                   HttpRequestMethod.POST,
                   CancellationToken.None,
                   clientInfo);
    }

}

#endregion
