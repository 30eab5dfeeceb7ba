/*
 * Fetches JSON objects from a REST server over HTTP. RestClient builds one HttpClient through
 * HttpClientFactory when it is constructed and reuses it for every request. Each GetObjectAsync
 * call first gets an access token from AuthTokenClient. It then builds the URL from the settings'
 * server path and port, sends a GET with a bearer token and deserializes the body into the
 * requested type with Json.NET. A non-success status code surfaces as an exception rather than as
 * a default result.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VelvoVik.Settings;

internal static class HttpClientFactory
{
    public static HttpClient CreateHttpClient(ZallerenGeneralSettings generalSettings)
    {
        HttpClient client;

        if (generalSettings.IsSecureConnectionEnabled)
        {
            // When secure connection is enabled, the handler's callback accepts a server
            // certificate only when the platform reports no SSL policy errors, so name mismatches
            // and untrusted or missing certificates are rejected.
            client = new HttpClient(new WebRequestHandler
            {
                ServerCertificateValidationCallback = (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None,
            });
        }
        else
        {
            client = new HttpClient();
        }

        return client;
    }
}

internal class RestClient
{
    private readonly HttpClient _httpClient;

    private readonly ZallerenGeneralSettings _generalSettings;

    public RestClient(ZallerenGeneralSettings generalSessionSettings)
    {
        _generalSettings = generalSessionSettings;

        _httpClient = HttpClientFactory.CreateHttpClient(_generalSettings);
    }

    public async Task<T> GetObjectAsync<T>(string objectUrlPath)
    {
        var tokenS = await AuthTokenClient.GetAccessToken(_generalSettings);

        var url = $"{_generalSettings.PrefixedServerPath}:{_generalSettings.RestServerPort}{objectUrlPath}";
        var response = await Get(url, tokenS);
        var result = JsonConvert.DeserializeObject<T>(response);
        return result;
    }

    private async Task<string> Get(string url, string tokenS)
    {
        var request = new HttpRequestMessage
        {
            Method = HttpMethod.Get,
            RequestUri = new Uri(url)
        };
        request.Headers.Add(HttpRequestHeader.Authorization.ToString(), "Bearer " + tokenS);
        request.Headers.Add(HttpRequestHeader.Accept.ToString(), "application/json");
        using (request)
        using (var response = await _httpClient.SendAsync(request))
        {
            // Throws HttpRequestException on any non-2xx status, so the body is read only for
            // successful responses.
            response.EnsureSuccessStatusCode();

            var responseContent = await response.Content.ReadAsStringAsync();
            return responseContent;
        }
    }
}
