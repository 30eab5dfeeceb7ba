/*
 * Fetches the list of logical devices from the REST service at the configured host and port. It
 * builds a Basic authorization header from the stored credentials, sends a GET through one shared
 * HttpClient, and deserializes the JSON body into an array of PwLogDev.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using TelreVan.ProWatchDataObjects;
using TelreVan.Settings;
using Newtonsoft.Json;

internal static class ProWatchApiClient
{
    /// <summary>
    /// One client is reused for every call, and any request that takes longer than five seconds is
    /// cancelled with an exception.
    /// </summary>
    private static readonly HttpClient _client = new HttpClient
    {
        Timeout = TimeSpan.FromSeconds(5)
    };

    public static async Task<PwLogDev[]> GetLogicalDevicesAsync(ProWatchGeneralSettings connectionSettings)
    {
        AuthenticationHeaderValue basic = getAuthHeader(connectionSettings);

        String url = String.Format("http://{0}:{1}/pwapi/logdevs", connectionSettings.Ip,
            connectionSettings.RestPort);

        var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Authorization = basic;
        HttpResponseMessage response = await _client.SendAsync(request);
        // Throws for any non-success status, so deserialization runs only on a success response.
        response.EnsureSuccessStatusCode();
        string jsonAnswer = await response.Content.ReadAsStringAsync();
        var devices = JsonConvert.DeserializeObject<PwLogDev[]>(jsonAnswer);
        return devices;
    }

    private static AuthenticationHeaderValue getAuthHeader(ProWatchGeneralSettings s)
    {
        // For example, user "op" with password "pw" gives "op:pw", which is UTF-8 encoded and then
        // base64 encoded to form the header value.
        string usernameAndPassword = $"{s.UserName}:{s.Password}";
        string base64 =
            Convert.ToBase64String(Encoding.UTF8.GetBytes(usernameAndPassword));
        return new AuthenticationHeaderValue("Basic", base64);
    }
}
