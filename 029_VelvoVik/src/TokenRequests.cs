/*
 * Gets an access token by POSTing form-encoded credentials from the settings to the server's token
 * endpoint and returning the AccessToken from the JSON reply. GetAccessTokenAsync builds the base
 * URL and parses the reply, while RequestTokenAsync sends the request.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using VelvoVik.Settings;

internal static class TokenRequests
{
	const string PasswordKey = "password";

	public static async Task<string> GetAccessTokenAsync(ZallerenGeneralSettings settings)
	{
		// The port is joined with a colon; port 8443 appends ":8443" to the prefixed path.
		string serverUrl = string.Format("{0}:{1}", settings.PrefixedServerPath, settings.RestServerPort);
		string responseText = await RequestTokenAsync(serverUrl, settings);
		TokenResponse tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(responseText);
		return tokenResponse.AccessToken;
	}

	static async Task<string> RequestTokenAsync(string serverUrl, ZallerenGeneralSettings settings)
	{
		using (HttpClient client = HttpClientFactory.CreateHttpClient(settings))
		{
			// The grant_type entry reuses PasswordKey, so the grant type sent is the literal
			// password grant.
			Dictionary<string, string> formValues = new Dictionary<string, string>
			{
			  { "username", settings.UserName },
			  { PasswordKey, settings.Password },
			  { "grant_type", PasswordKey },
			  { "client_id", settings.ClientId }
			};
			string requestUrl = string.Format("{0}/api/v1/authorization/tokens", serverUrl);
			FormUrlEncodedContent content = new FormUrlEncodedContent(formValues);
			HttpResponseMessage response = await client.PostAsync(requestUrl, content);

			// The body is read before the status check so that a failure can carry the server's
			// reply text as its exception message.
			string responseText = await response.Content.ReadAsStringAsync();
			try
			{
				response.EnsureSuccessStatusCode();
			}
			catch (HttpRequestException exception)
			{
				throw new HttpRequestException(responseText, exception);
			}
			return responseText;
		}
	}
}
