/*
 * Fetches queue channel data over HTTP from one fixed server URL and returns it with the status
 * code and any error text in a PayloadWrapper. GetQueuesAsync checks its arguments, authorizes a
 * new AuthContext and GETs api/queues under the base URL. It then passes the response to
 * ParsePayloadAsync, which deserializes the body only on 200 OK and otherwise asks GetErrorMessage
 * for the error text.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.ConfigProviding;
using Gardalor.Util;
using MessengerBotIntegration.SmartAssistant.RequestParameters;
using MessengerBotIntegration.SmartAssistant.Types;
using MessengerBotIntegration.SmartAssistant.Types.RestTypes.Queues;
using Newtonsoft.Json;
using Url = Gardalor.Util.UrlHelper;

internal class QueueDataProvider : IQueueClient {
    /// <summary>
    /// Base URL fixed at construction; each request appends its relative path to it.
    /// </summary>
    private readonly string _serverUrl;
    public QueueDataProvider(string url) {
		_serverUrl = url;
    }
    /// <exception cref="System.ArgumentNullException">authInfo</exception>
    /// <exception cref="System.ArgumentNullException">getQueuesRequestParameters</exception>
    public async Task<PayloadWrapper<QueueChannelsData>> GetQueuesAsync(
        AuthInfo authInfo,
        GetQueuesRequestParameters getQueuesRequestParameters
    ) {
        if (authInfo == null) {
            throw new ArgumentNullException(nameof(authInfo));
        }
        if (getQueuesRequestParameters == null) {
            throw new ArgumentNullException(nameof(getQueuesRequestParameters));
        }

        // A new context is built for every call, so no authorization state carries over between
        // requests.
        var authContext = new AuthContext();
        RequestAuthorizer.Authorize(authContext, authInfo);
        var requestUrl = Url.CombineUrl(
            _serverUrl,
            "api/queues"
        );
        var response = await authContext
            .GetAsync(requestUrl);
        // Non-OK statuses are not thrown; the caller must inspect Code and ErrorMessage on the
        // returned wrapper.
        return await
            ParsePayloadAsync<QueueChannelsData>(response);
    }

    private async Task<PayloadWrapper<TPayload>> ParsePayloadAsync<TPayload>(
        HttpResponseMessage httpResponseMessage
    )
    {
        var wrapper = new PayloadWrapper<TPayload>
        {
			Code = httpResponseMessage.StatusCode,
	        ErrorMessage = string.Empty
		};
        // The body is always decoded as UTF-8, whatever charset the response declares.
        var responseEntityBytes = await httpResponseMessage.Content.ReadAsByteArrayAsync();
        var content = Encoding.UTF8.GetString(responseEntityBytes);
        if (wrapper.Code == HttpStatusCode.OK) {
	        // Malformed JSON on a 200 response is not caught here and propagates to the caller; a
	        // literal null body leaves Payload null.
	        wrapper.Payload = JsonConvert.DeserializeObject<TPayload>(content);
	        return wrapper;
        }
        wrapper.ErrorMessage = GetErrorMessage(content);
        return wrapper;
    }
	private string GetErrorMessage(string responseBody) {
		RestErrorDescription errorDescription;
		try {
			// JSON errors are swallowed only in this path, because an error body need not be JSON
			// at all.
			errorDescription = JsonConvert.DeserializeObject<RestErrorDescription>(responseBody);
		} catch (JsonException) {
			errorDescription = null;
		}
		// A plain-text body such as "Bad request" fails to parse and yields "ERROR: Bad request";
		// a body of "null" deserializes to null and takes the same path.
		if (errorDescription == null) {
			return string.Format("ERROR: {0}", responseBody);
		}
		return errorDescription.ErrorMessage;
	}
}
