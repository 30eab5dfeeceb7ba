/*
 * Wraps a cloud HTTP API in one typed method per endpoint. Each method appends a fixed path to the
 * base URL from the URL provider. It then hands the credentials, URL, HTTP verb, a cancellation
 * token and sometimes a body to the request executor, and returns that result unchanged. The two
 * collaborators set in the constructor are the only state. No method catches exceptions or
 * inspects responses, and methods without a token parameter pass CancellationToken.None.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Gardalor;
using Gardalor.Action_;
using Gardalor.CloudIntegration;

using DataTransferObjects = Gardalor.CloudIntegration.DataTransferObjects;

internal class CloudSystemService : IService, CloudApiClient
{
    #region Constructors

    /// <summary>
    /// Performs every request; this class only chooses URL, verb, token and body.
    /// </summary>
    private readonly ICloudRequestExecutor _requestExecutor;

    /// <summary>
    /// GetBaseUrl is called again on every request, so a new provider value affects the next call;
    /// paths begin with "/", so a base URL ending in a slash produces a double slash.
    /// </summary>
    private readonly ICloudUrlProvider _urlProvider;

    public CloudSystemService(
        ICloudRequestExecutor requestExecutor,
        ICloudUrlProvider urlProvider
    ) {
        // Arguments are stored without null checks, so a null collaborator fails only when a
        // method first uses it.
        _requestExecutor = requestExecutor;
        _urlProvider = urlProvider;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Both overloads build the same URL and send GET: this one passes the caller's token, the
    /// one-argument overload passes CancellationToken.None, so the server receives the same
    /// request from either overload.
    /// </summary>
    public async Task<CloudResponse<DataTransferObjects.SystemInformation>> GetSystemInformationAsync(
        CloudAccountCredentials credentials,
        CancellationToken cancellationToken
    ) {
        var url = $"{_urlProvider.GetBaseUrl()}/api/v1/system";

        return await _requestExecutor.ExecuteRequestAsync<DataTransferObjects.SystemInformation>(
            credentials,
            url,
            HttpRequestMethod.GET,
            cancellationToken
        );
    }

    public async Task<CloudResponse<DataTransferObjects.SystemInformation>> GetSystemInformationAsync(
        CloudAccountCredentials credentials
    ) {
        var url = $"{_urlProvider.GetBaseUrl()}/api/v1/system";

        return await _requestExecutor.ExecuteRequestAsync<DataTransferObjects.SystemInformation>(
            credentials,
            url,
            HttpRequestMethod.GET,
            CancellationToken.None
        );
    }

    /// <summary>
    /// Sends DELETE, and the untyped executor overload returns a response without a payload; for
    /// example, systemId 42 gives "{base}/api/v1/system/42".
    /// </summary>
    public async Task<CloudResponseBase> SystemByIdAsync(
        CloudAccountCredentials credentials,
        int systemId,
        CancellationToken cancellationToken
    ) {
        var url = $"{_urlProvider.GetBaseUrl()}/api/v1/system/{systemId}";

        return await _requestExecutor.ExecuteRequestAsync(
            credentials,
            url,
            HttpRequestMethod.DELETE,
            cancellationToken
        );
    }

    public async Task<CloudResponseBase> SaveSystemServersAsync(
        CloudAccountCredentials credentials,
        DataTransferObjects.SystemInformation systemInformation
    ) {
        var url = $"{_urlProvider.GetBaseUrl()}/api/v1/system/servers";

        // The only request here with a body: the passed SystemInformation is sent with PUT.
        var response = await _requestExecutor.ExecuteRequestAsync(
            credentials,
            url,
            HttpRequestMethod.PUT,
            CancellationToken.None,
            systemInformation
        );

        return response;
    }

    public async Task<CloudResponse<DataTransferObjects.SignalServerInformation>> GetSignalServerAsync(
        CloudAccountCredentials credentials,
        int systemId,
        Guid serverId
    ) {
        // Example: systemId 7 gives "{base}/api/v1/system/7/server/{serverId}/signalserver", with
        // the Guid in its default hyphenated form.
        var url = $"{_urlProvider.GetBaseUrl()}" +
            $"/api/v1/system/{systemId}" +
            $"/server/{serverId}" +
            $"/signalserver";

        // Uses POST with no body, and the caller cannot cancel it.
        return await _requestExecutor.ExecuteRequestAsync<DataTransferObjects.SignalServerInformation>(
            credentials,
            url,
            HttpRequestMethod.POST,
            CancellationToken.None
        );
    }
    public async Task<CloudResponse<DataTransferObjects.SignalServerInformation>> GetSignalServerInformation(
        CloudAccountCredentials credentials,
        Guid serverGuid
    ) {
        // Identifies the server by Guid alone, without a system id, and reads it with GET.
        var url = $"{_urlProvider.GetBaseUrl()}" +
            $"/api/v1/system/server/{serverGuid}" +
            $"/signalserver";

        return await _requestExecutor.ExecuteRequestAsync<DataTransferObjects.SignalServerInformation>(
            credentials,
            url,
            HttpRequestMethod.GET,
            CancellationToken.None
        );
    }

    public async Task<CloudResponse<DataTransferObjects.CloudUserConnectionInformation>> GetConnectionInformationAsync(
        CloudAccountCredentials credentials
    ) {
        // This endpoint's URL has no parameters, so the result depends only on the credentials.
        var url = $"{_urlProvider.GetBaseUrl()}/api/v1/connection";

        return await _requestExecutor.ExecuteRequestAsync<DataTransferObjects.CloudUserConnectionInformation>(
            credentials,
            url,
            HttpRequestMethod.GET,
            CancellationToken.None
        );
    }

    #endregion
}
