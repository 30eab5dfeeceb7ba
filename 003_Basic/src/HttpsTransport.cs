/*
 * Wraps the tunnel's TCP stream in TLS: GetNetworkStream builds an SslStream over the client's
 * stream and authenticates as client, using Host as the target name.
 */
using System.IO;
using System.Net.Sockets;
using System.Net.Security;

class HttpsTransport : RtspHttpTunnelClient
{
	public HttpsTransport(RtspStreamSettings parameters) : base(parameters)
	{
	}

	protected override string ProtocolName => "HTTPS";

	protected override Stream GetNetworkStream(TcpClient client)
	{
		SslStream sslStream = new SslStream(client.GetStream(), true, (sender, certificate, chain, errors) => { return true; });
		sslStream.AuthenticateAsClient(string.Format("{0}", Host));
		return sslStream;
	}
}
