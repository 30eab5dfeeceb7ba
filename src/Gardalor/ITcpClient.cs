using System.IO;
using System.Net.Sockets;

namespace Gardalor
{
	/// <summary>A TCP connection to a device, as the RTSP sessions use it.</summary>
	public interface ITcpClient
	{
		int SendTimeout { get; set; }

		int ReceiveTimeout { get; set; }

		void Connect(string host, int port);

		Stream GetStream();

		void Close();
	}

	/// <summary>Makes the TCP connections of the RTSP sessions.</summary>
	public interface ITcpClientFactory
	{
		ITcpClient CreateTcpClient(bool extendedTimeout, bool ipv6);
	}

	public static class TcpClientFactoryExtensions
	{
		/// <summary>A connection with the standard timeout to the device the parameters name (over IPv6 if they say so).</summary>
		public static ITcpClient CreateTcpClient(this ITcpClientFactory factory, RealTimeFrameProviding.ConnectionParameters parameters)
		{
			return factory.CreateTcpClient(false, parameters.IsIpv6Enabled);
		}
	}

	/// <summary>Connections made by TcpClientFactory with its standard settings.</summary>
	public class StandardTcpClientFactory : ITcpClientFactory
	{
		public ITcpClient CreateTcpClient(bool extendedTimeout, bool ipv6)
		{
			return new StandardTcpClient(TcpClientFactory.CreateTcpClient(extendedTimeout, ipv6));
		}

		class StandardTcpClient : ITcpClient, System.IDisposable
		{
			readonly TcpClient _client;

			public StandardTcpClient(TcpClient client)
			{
				_client = client;
			}

			public int SendTimeout { get => _client.SendTimeout; set => _client.SendTimeout = value; }

			public int ReceiveTimeout { get => _client.ReceiveTimeout; set => _client.ReceiveTimeout = value; }

			public void Connect(string host, int port) => _client.Connect(host, port);

			public Stream GetStream() => _client.GetStream();

			public void Close() => _client.Close();

			public void Dispose() => _client.Close();
		}
	}
}
