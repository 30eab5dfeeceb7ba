using System;
using Gardalor.ClientServer;
using Gardalor.Network;

namespace Gardalor.Config
{
	/// <summary>
	/// A server of the system, as the common configuration lists it.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class SecServer
	{
		public SecServer()
		{
			Id = Guid.NewGuid();
			ServerNetworkInfo = new ServerNetworkInfo();
		}

		public Guid Id { get; set; }

		public string Name { get; set; }

		public ServerNetworkInfo ServerNetworkInfo { get; set; }

		public string Ip
		{
			get { return ServerNetworkInfo.Ip; }
			set { ServerNetworkInfo.Ip = value; }
		}

		public int Port
		{
			get { return ServerNetworkInfo.Port; }
			set { ServerNetworkInfo.Port = value; }
		}

		public int SslPort => ServerNetworkInfo.SslPort;

		public bool IsReplicationServer { get; set; }

		public bool UseFastReservation { get; set; }

		/// <summary>The server only analyses the channels bound to it as their analytics server (ChannelBindings.VideoAnalyticsServerId).</summary>
		public bool VideoAnalyticsServer { get; set; }

		public bool IsVideoAnalyticsServer()
		{
			return VideoAnalyticsServer;
		}

		/// <summary>When this server replicates the archive (a replication server's schedule).</summary>
		public ReplicationSheduler ReplicationSheduler { get; set; }

		public LicParams LicParams { get; set; }

		public PlatformInformation PlatformInformation { get; set; }

		public string GetServerUrl()
		{
			return $"http://{ServerNetworkInfo.Ip}:{ServerNetworkInfo.Port}";
		}

		/// <summary>
		/// The server's inner and outer addresses for the protocol (HTTPS on the SSL ports); the outer one is null
		/// when the server has no outer address.
		/// </summary>
		public ServerUrls GetServerUrls(NetworkProtocol protocol)
		{
			var info = ServerNetworkInfo;
			var https = protocol == NetworkProtocol.Https;
			var scheme = https ? "https" : "http";
			var localUrl = $"{scheme}://{info.Ip}:{(https ? info.SslPort : info.Port)}";
			var externalUrl = string.IsNullOrEmpty(info.ExternalIp)
				? null
				: $"{scheme}://{info.ExternalIp}:{(https ? info.ExternalSslPort : info.ExternalPort)}";
			return new ServerUrls(localUrl, externalUrl);
		}

		/// <summary>
		/// The server's HTTP addresses, inner and outer, as a location (StorageInfo keeps the store's so).
		/// </summary>
		public ServerLocation GetServerLocation()
		{
			var urls = GetServerUrls(NetworkProtocol.Http);
			return new ServerLocation(urls.LocalUrl, urls.ExternalUrl);
		}
	}
}
