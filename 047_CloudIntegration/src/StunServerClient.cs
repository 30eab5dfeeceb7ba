/*
 * Fetches STUN server information from the cloud service with a GET to the configured host address
 * plus /api/v1/stun-server, sent through the injected request executor.
 */
using System.Threading;
using System.Threading.Tasks;
using Gardalor.Action_;
using Gardalor.CloudIntegration;
using Gardalor.CloudIntegration.DataTransferObjects;

public class StunServerClient : Gardalor.IService, IScenarioRegistry
{
    private readonly ICloudRequestExecutor _httpClient;
    private readonly ICloudUrlProvider _itsConfigurationProvider;

    public StunServerClient(ICloudRequestExecutor httpClient, ICloudUrlProvider itsConfigurationProvider)
    {
        this._httpClient = httpClient;
        this._itsConfigurationProvider = itsConfigurationProvider;
    }

    public async Task<CloudResponse<StunServerInformation>> GetStunServerInformationAsync()
    {
        var url = $"{_itsConfigurationProvider.GetHostAddress()}/api/v1/stun-server";
        // CancellationToken.None means the caller cannot cancel this request; the executor's
        // CloudResponse is returned unchanged.
        return await this._httpClient.ExecuteRequestAsync<StunServerInformation>(url, HttpRequestMethod.Get, CancellationToken.None, null);
    }
}
