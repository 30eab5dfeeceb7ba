using System;
using Gardalor.ConfigProviding;

/// <summary>
/// The address ("http://host:port") at which a server's HTTP API answers: the given host, on the client-server port of
/// this server's configuration.
/// </summary>
public class ProviderUriFactory
{
	private readonly ISingleServerConfigReader _singleServerConfigReader;

	public ProviderUriFactory(ISingleServerConfigReader singleServerConfigReader)
	{
		if (singleServerConfigReader == null)
			throw new ArgumentNullException(nameof(singleServerConfigReader));
		_singleServerConfigReader = singleServerConfigReader;
	}

	public string CreateToServer(string host)
	{
		return new UriBuilder(Uri.UriSchemeHttp, host, _singleServerConfigReader.GetServerPort()).Uri.GetLeftPart(UriPartial.Authority);
	}
}
