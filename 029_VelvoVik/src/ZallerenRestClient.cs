/*
 * Fetches JSON resources from the REST server and deserializes them into the caller's type. Each
 * GetObjectAsync call gets an access token first, then sends a bearer-authenticated GET through
 * the one HttpClient made from the settings.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VelvoVik.Settings;

internal class ZallerenRestClient
{
    private readonly HttpClient _httpClient;
    private readonly ZallerenGeneralSettings _settings;

    public ZallerenRestClient( ZallerenGeneralSettings settings )
    {
        _settings = settings;
		_httpClient = HttpClientFactory.CreateHttpClient( _settings );
	}


    public async Task<T> GetObjectAsync<T>( string objectUrlPath )
	{
		var token = await TokenRequests.GetAccessTokenAsync( _settings );
		var json = await GetStringAsync( $"{_settings.PrefixedServerPath}:{_settings.RestServerPort}{objectUrlPath}", token );
		return JsonConvert.DeserializeObject<T>( json );
	}


	private async Task<string> GetStringAsync( String url, String token )
	{
		var request = new HttpRequestMessage
		{
			Method = HttpMethod.Get,
			RequestUri = new Uri( url ),
			Headers =
			{
				{ HttpRequestHeader.Authorization.ToString(), $"Bearer {token}" },
				{ HttpRequestHeader.Accept.ToString(), "application/json" }
			}
		};
		using( request )
		using( var response = await _httpClient.SendAsync( request ) )
		{
			// A non-success status throws here, so no body is read or deserialized.
			response.EnsureSuccessStatusCode();

			var content = await response.Content.ReadAsStringAsync();
			return content;
		}
	}
}
