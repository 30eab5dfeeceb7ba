/*
 * Obtains an access token by posting the configured user name, password and client id as a
 * form-encoded password grant to the server's token endpoint, then reads the access_token field
 * from the JSON reply. A non-success status raises an HttpRequestException whose message is the
 * response body.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VelvoVik.Settings;

internal static class AuthTokenClient
{
    /// <summary>
    /// Serves both as the form key for the password and as the grant_type value.
    /// </summary>
    private const string PASSWORD = "password";
 
    /// <summary>
    /// Получает токен аутентификации
    /// </summary>
    /// <param name="settings">Параметры подключения к Zalleren</param>
    /// <returns>Токен доступа Zalleren</returns>
    public static async Task<string> GetAccessToken(ZallerenGeneralSettings settings)
    {
        // The base URL is the prefixed server path, a colon and the REST port.
        var response = await GetAuthResponseAsync($"{settings.PrefixedServerPath}:{settings.RestServerPort}", settings);
        return JsonConvert.DeserializeObject<TokenResponse>(response).AccessToken;
    }

    private static async Task<string> GetAuthResponseAsync(string baseUrl, ZallerenGeneralSettings settings)
    {
        using (var client = HttpClientFactory.CreateHttpClient(settings))
        {
            var parameters = new Dictionary<string, string>
            {
                { "username", settings.UserName },
                { PASSWORD, settings.Password },
                { "grant_type", PASSWORD },
                { "client_id", settings.ClientId }
            };
            var url = $"{baseUrl}/api/v1/authorization/tokens";
            var content = new FormUrlEncodedContent(parameters);
            var response = await client.PostAsync(url, content);
            var body = await response.Content.ReadAsStringAsync();
            // The body is read before the status check, so the server's error text becomes the
            // exception message and the original exception becomes its InnerException.
            try
            {
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException ex)
            {
                throw new HttpRequestException(body, ex);
            }
            return body;
        }
    }
}
