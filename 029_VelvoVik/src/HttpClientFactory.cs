/*
 * Creates the HttpClient for REST calls; with secure connection enabled, a server certificate is
 * accepted only when validation reports no policy errors.
 */
using System.Net.Http;
using System.Net.Security;
using VelvoVik.Settings;

internal static class HttpClientFactory
{
	public static HttpClient CreateHttpClient( ZallerenGeneralSettings settings )
	{
		if ( settings.IsSecureConnectionEnabled )
		{
			var handler = new WebRequestHandler
			{
				ServerCertificateValidationCallback = ( sender, cert, chain, sslPolicyErrors ) => sslPolicyErrors == SslPolicyErrors.None
			};

			return new HttpClient( handler );
		}

		return new HttpClient();
	}
}
