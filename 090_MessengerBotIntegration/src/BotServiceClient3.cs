/*
 * Wraps the HTTP API of a remote bot service for accounts, systems, users, email and confirmation
 * codes. Each public method builds a URL from the configured base address plus a versioned path,
 * sends it through the injected request sender, either directly or through a shared helper, and
 * turns the HTTP status into a ResultStatus through the response worker. A null response from the
 * sender becomes ConnectionError and is not logged, while any other mapped status that is not OK
 * is logged with the URL and method. The user list and the licence parameters are the only calls
 * that read a body, and they read it as JSON only on HTTP 200. The class holds no mutable state;
 * its three dependencies are set once in the constructor.
 */
using Gardalor.Config;
using Gardalor.MessengerBotIntegration;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using Gardalor.MessengerBotIntegration.Responses;
using Gardalor.MessengerBotIntegrationDTO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using JsonSerializer = ResponseSerializer;
using ResponseFactory = IResponseWorker;

/// <summary>
/// Every request goes through the same steps: build the URL, send, treat a null response as a
/// connection failure, map the status, log it if it is not OK, then return a result. A change to
/// one method's error handling usually belongs in all of them.
/// </summary>
internal class BotServiceClient3 : Gardalor.IService, BotServiceClient, IUserService
{
    /// <summary>
    /// The dependencies are stored without null checks, so a null argument fails only when the
    /// first request is made.
    /// </summary>
    public BotServiceClient3(MessengerBotIntegration.MessengerBotService2 cfgManager, IHttpRequestSender requestSender, ResponseFactory responseFactory)
    {
        this._cfgManager = cfgManager;
        this._requestSender = requestSender;
        this._responseFactory = responseFactory;
    }

    public async Task<BotServiceResult> ChangePasswordAsync(AccountCredential credentials, int confirmationCode)
    {
        // The base URL is concatenated directly with "api/...", so GetBotUrl must return an
        // address ending in a path separator. The confirmation code is an int, so it needs no
        // escaping in the query string.
        var url = _cfgManager.GetBotUrl() + string.Format("api/v1/accounts/password?confirmationCode={0}", confirmationCode);
        const string method = "PUT";
        // Credentials go in the fourth argument, where other methods pass the payload object, and
        // the third argument is null. CreateAccountAsync sends its request the same way.
        using (var response = await _requestSender.SendRequestAsync(url, method, null, credentials))
        {
            // A using block on a null reference is legal in C#, so the null check inside it runs
            // before anything is disposed.
            if (response == null)
            {
                return new BotServiceResult(ResultStatus.ConnectionError);
            }
            var status = _responseFactory.MapStatusCode(response.StatusCode);
            // The logged URL leaves out the query string, so the confirmation code is never
            // written to the error log.
            MethodDebugInfo(status, _cfgManager.GetBotUrl() + "api/v1/accounts/password", method);
            return new BotServiceResult(status);
        }
    }

    public async Task<BotServiceResult> RegisterUserAsync(AccountCredential credentials, Guid systemToken, BotUser user)
    {
        // The Guid is formatted with its default hyphenated form. For example, a system token of
        // 1234...-...-... gives "{base}api/v1/systems/1234...-.../users".
        var url = string.Format("{0}api/v1/systems/{1}/users", _cfgManager.GetBotUrl(), systemToken);
        const string method = "POST";
        using (var response = await _requestSender.SendRequestAsync(url, method, credentials, user))
        {
            if (response == null)
            {
                return new BotServiceResult(ResultStatus.ConnectionError);
            }
            var status = _responseFactory.MapStatusCode(response.StatusCode);
            MethodDebugInfo(status, url, method);
            return new BotServiceResult(status);
        }
    }

    /// <summary>
    /// This call uses the v2 users endpoint, while register, update, delete and invite use v1.
    /// </summary>
    public async Task<BotServiceResponse<IEnumerable<BotUser>>> GetRegisteredUsersAsync(AccountCredential credentials, Guid systemToken)
    {
        var url = string.Format("{0}api/v2/systems/{1}/users", _cfgManager.GetBotUrl(), systemToken);
        const string method = "GET";
        using (var response = await _requestSender.SendRequestAsync(url, method, credentials, null))
        {
            if (response == null)
            {
                // A connection failure returns a null list, not an empty one, so callers must tell
                // "no answer" apart from "no users".
                return new BotServiceResponse<IEnumerable<BotUser>>(ResultStatus.ConnectionError, null);
            }
            // The body is read only when the raw HTTP code is exactly 200. Any other code gives an
            // empty list, even one the worker maps to OK, such as 204. The status below is mapped
            // independently of this choice.
            IEnumerable<BotUser> users = response.StatusCode == HttpStatusCode.OK
                ? await ReadResponseAsync<IEnumerable<BotUser>>(response)
                : new List<BotUser>();
            var status = _responseFactory.MapStatusCode(response.StatusCode);
            MethodDebugInfo(status, url, method);
            return new BotServiceResponse<IEnumerable<BotUser>>(status, users);
        }
    }

    public async Task<BotServiceResult> UpdateUserAsync(AccountCredential credentials, Guid systemToken, BotUser user)
    {
        // user.Token is read before any request is made, so a null user throws here and no HTTP
        // call takes place.
        var url = string.Format("{0}api/v1/systems/{1}/users/{2}", _cfgManager.GetBotUrl(), systemToken, user.Token);
        const string method = "PUT";
        using (var response = await _requestSender.SendRequestAsync(url, method, credentials, user))
        {
            if (response == null)
            {
                return new BotServiceResult(ResultStatus.ConnectionError);
            }
            var status = _responseFactory.MapStatusCode(response.StatusCode);
            MethodDebugInfo(status, url, method);
            return new BotServiceResult(status);
        }
    }

    public async Task<BotServiceResult> DeleteUserAsync(AccountCredential credentials, Guid systemToken, Guid userToken)
    {
        var url = string.Format("{0}api/v1/systems/{1}/users/{2}", _cfgManager.GetBotUrl(), systemToken, userToken);
        const string method = "DELETE";
        using (var response = await _requestSender.SendRequestAsync(url, method, credentials, null))
        {
            if (response == null)
            {
                return new BotServiceResult(ResultStatus.ConnectionError);
            }
            var status = _responseFactory.MapStatusCode(response.StatusCode);
            MethodDebugInfo(status, url, method);
            return new BotServiceResult(status);
        }
    }

    public async Task<BotServiceResult> CreateAccountAsync(AccountCredential credentials)
    {
        var url = _cfgManager.GetBotUrl() + "api/v2/accounts";
        const string method = "POST";
        using (var response = await _requestSender.SendRequestAsync(url, method, null, credentials))
        {
            if (response == null)
            {
                return new BotServiceResult(ResultStatus.ConnectionError);
            }
            var status = _responseFactory.MapStatusCode(response.StatusCode);
            MethodDebugInfo(status, url, method);
            return new BotServiceResult(status);
        }
    }

    public async Task<BotServiceResult> CreateSystemAsync(AccountCredential credentials, Guid systemToken)
    {
        var url = string.Format("{0}api/v1/systems/{1}", _cfgManager.GetBotUrl(), systemToken);
        const string method = "POST";
        using (var response = await _requestSender.SendRequestAsync(url, method, credentials, null))
        {
            if (response == null)
            {
                return new BotServiceResult(ResultStatus.ConnectionError);
            }
            var status = _responseFactory.MapStatusCode(response.StatusCode);
            MethodDebugInfo(status, url, method);
            return new BotServiceResult(status);
        }
    }

    /// <summary>
    /// Both overloads return the helper's task without awaiting it. They differ only in the URL: v1
    /// with a trailing slash, or v2 with the system token appended.
    /// </summary>
    public Task<BotServiceResponse<BotServiceLicenceParameters>> GetAccountAsync(AccountCredential credentials, string accountId)
    {
        var url = string.Format("{0}api/v1/accounts/{1}/", _cfgManager.GetBotUrl(), accountId);
        return GetLicenceParametersAsync(url, credentials);
    }

    public Task<BotServiceResponse<BotServiceLicenceParameters>> GetAccountAsync(AccountCredential credentials, string accountId, Guid systemToken)
    {
        var url = string.Format("{0}api/v2/accounts/{1}/{2}", _cfgManager.GetBotUrl(), accountId, systemToken);
        return GetLicenceParametersAsync(url, credentials);
    }

    /// <summary>
    /// The status is mapped and logged before the body is touched. Only HTTP 200 leads to
    /// deserialization; any other code returns the mapped status with null parameters.
    /// </summary>
    private async Task<BotServiceResponse<BotServiceLicenceParameters>> GetLicenceParametersAsync(string url, AccountCredential credentials)
    {
        const string method = "GET";
        using (var response = await _requestSender.SendRequestAsync(url, method, credentials, null))
        {
            if (response == null)
            {
                return new BotServiceResponse<BotServiceLicenceParameters>(ResultStatus.ConnectionError, null);
            }
            var status = _responseFactory.MapStatusCode(response.StatusCode);
            MethodDebugInfo(status, url, method);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                return new BotServiceResponse<BotServiceLicenceParameters>(status, null);
            }
            var parameters = await ReadResponseAsync<BotServiceLicenceParameters>(response);
            return new BotServiceResponse<BotServiceLicenceParameters>(status, parameters);
        }
    }

    public async Task<BotServiceResult> UpdateAccountAsync(AccountCredential credentials, string accountId, BotServiceLicenceParameters licenceParameters)
    {
        // This is the same v1 account URL that GetAccountAsync reads, including the trailing
        // slash, so a read and an update address the same resource.
        var url = string.Format("{0}api/v1/accounts/{1}/", _cfgManager.GetBotUrl(), accountId);
        const string method = "PUT";
        using (var response = await _requestSender.SendRequestAsync(url, method, credentials, licenceParameters))
        {
            if (response == null)
            {
                return new BotServiceResult(ResultStatus.ConnectionError);
            }
            var status = _responseFactory.MapStatusCode(response.StatusCode);
            MethodDebugInfo(status, url, method);
            return new BotServiceResult(status);
        }
    }

    public async Task<BotServiceResult> DeleteSystemAsync(AccountCredential credentials, Guid systemToken)
    {
        var url = string.Format("{0}api/v1/systems/{1}", _cfgManager.GetBotUrl(), systemToken);
        const string method = "DELETE";
        using (var response = await _requestSender.SendRequestAsync(url, method, credentials, null))
        {
            if (response == null)
            {
                return new BotServiceResult(ResultStatus.ConnectionError);
            }
            var status = _responseFactory.MapStatusCode(response.StatusCode);
            MethodDebugInfo(status, url, method);
            return new BotServiceResult(status);
        }
    }

    public async Task<BotServiceResult> SendEmailAsync(AccountCredential credentials, EmailParameters emailParameters)
    {
        var url = string.Format("{0}api/v1/sendemail", _cfgManager.GetBotUrl());
        const string method = "POST";
        using (var response = await _requestSender.SendRequestAsync(url, method, credentials, emailParameters))
        {
            if (response == null)
            {
                return new BotServiceResult(ResultStatus.ConnectionError);
            }
            var status = _responseFactory.MapStatusCode(response.StatusCode);
            MethodDebugInfo(status, url, method);
            return new BotServiceResult(status);
        }
    }

    public async Task<BotServiceResult> SendInviteAsync(AccountCredential credentials, Guid systemToken, BotUser user)
    {
        // The user's token appears in the path, and the whole user object is also sent as the
        // payload.
        var url = string.Format("{0}api/v1/systems/{1}/users/{2}/sendinvite", _cfgManager.GetBotUrl(), systemToken, user.Token);
        const string method = "POST";
        using (var response = await _requestSender.SendRequestAsync(url, method, credentials, user))
        {
            if (response == null)
            {
                return new BotServiceResult(ResultStatus.ConnectionError);
            }
            var status = _responseFactory.MapStatusCode(response.StatusCode);
            MethodDebugInfo(status, url, method);
            return new BotServiceResult(status);
        }
    }

    public async Task<BotServiceResult> CreateConfirmationCodeAsync(string resource, ConfirmationCodeType confirmationCodeType)
    {
        // The enum argument is formatted by string.Format, which writes its member name, not its
        // number. The resource string is inserted into the path unescaped, so it must already be
        // valid there.
        var url = string.Format("{0}api/v2/{1}/confirmationcode/create?type={2}", _cfgManager.GetBotUrl(), resource, confirmationCodeType);
        const string method = "POST";
        // Both the credential and the payload arguments are null, so these confirmation-code calls
        // carry only what is in the URL. ValidateConfirmationCodeAsync sends its request the same
        // way.
        using (var response = await _requestSender.SendRequestAsync(url, method, null, null))
        {
            if (response == null)
            {
                return new BotServiceResult(ResultStatus.ConnectionError);
            }
            var status = _responseFactory.MapStatusCode(response.StatusCode);
            MethodDebugInfo(status, url, method);
            return new BotServiceResult(status);
        }
    }

    public async Task<BotServiceResult> ValidateConfirmationCodeAsync(string resource, int confirmationCode)
    {
        var url = string.Format("{0}api/v2/{1}/confirmationcode/{2}/validate", _cfgManager.GetBotUrl(), resource, confirmationCode);
        const string method = "GET";
        using (var response = await _requestSender.SendRequestAsync(url, method, null, null))
        {
            if (response == null)
            {
                return new BotServiceResult(ResultStatus.ConnectionError);
            }
            var status = _responseFactory.MapStatusCode(response.StatusCode);
            MethodDebugInfo(status, string.Format("{0}api/v2/{1}/confirmationcode/***/validate", _cfgManager.GetBotUrl(), resource), method);
            return new BotServiceResult(status);
        }
    }

    /// <summary>
    /// Reads the whole response body into a buffer, sized from ContentLength when the server sends one, and deserializes it as
    /// JSON into T. The stream is disposed here, and the response is disposed by the caller.
    /// </summary>
    private static async Task<T> ReadResponseAsync<T>(HttpWebResponse response)
    {
        using (var stream = response.GetResponseStream())
        {
            // HttpWebResponse reports -1 when no Content-Length header is present. In that case
            // the whole stream is copied into a growable MemoryStream, because no buffer size is
            // known in advance.
            if (response.ContentLength < 0)
            {
                using (var memory = new MemoryStream())
                {
                    await stream.CopyToAsync(memory);
                    return JsonSerializer.Deserialize<T>(Encoding.UTF8.GetString(memory.ToArray()));
                }
            }
            // With a known length, the loop fills the buffer exactly. For a length of 10, reads of
            // 6 and then 4 bring the offset to 10 and end the loop. A single ReadAsync may return
            // fewer bytes than asked for, which is why the loop is needed.
            var buffer = new byte[response.ContentLength];
            var offset = 0;
            while (offset != response.ContentLength)
            {
                var read = await stream.ReadAsync(buffer, offset, buffer.Length - offset);
                // A read of 0 means the stream ended early. The loop then stops, and only the
                // bytes received so far, the first offset bytes, are decoded. For example, if the
                // stream ends after 6 of 10 bytes, 6 bytes are deserialized.
                if (read == 0)
                {
                    break;
                }
                offset += read;
            }
            // Decoding with an explicit count keeps any unfilled tail of the buffer out of the
            // JSON text.
            return JsonSerializer.Deserialize<T>(Encoding.UTF8.GetString(buffer, 0, offset));
        }
    }

    /// <summary>
    /// Only statuses that are not OK are logged, so successful calls write nothing. Connection
    /// failures return before this method is called, so they never reach this log.
    /// </summary>
    private void MethodDebugInfo(ResultStatus res, string requestUrl, string requestMethod)
    {
        if (res == ResultStatus.OK)
        {
            return;
        }
        // The message is built from two format calls joined together, and it ends with the mapped
        // ResultStatus name, not the raw HTTP code.
        LoggerFactory.LogError(string.Format("Error occurred while send request to bot service. Request Url: {0}, method: {1}, ", requestUrl, requestMethod) + string.Format("errorStatus: {0}", res));
    }

    /// <summary>
    /// This field is used only to read the base URL for each request. It is read again on every
    /// call, so a changed configuration takes effect on the next request.
    /// </summary>
    private readonly MessengerBotIntegration.MessengerBotService2 _cfgManager;

    private readonly IHttpRequestSender _requestSender;

    /// <summary>
    /// This field turns each HttpStatusCode into the ResultStatus that callers receive and that
    /// decides whether the request is logged.
    /// </summary>
    private readonly ResponseFactory _responseFactory;
}
