using System;
using System.Collections.Generic;

namespace Gardalor.Config
{
	/// <summary>
	/// This server's own settings: the drives its archive lives on, the network folders it shares, the port
	/// it listens on, whether it opens its ports (UPnP) and pushes to a push server, and its multicast interface.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ServerSettings
	{
		public List<ArchiveDriveSettings> archiveDrivesList = new List<ArchiveDriveSettings>();

		public List<NetworkDriveSettings> networkDrives = new List<NetworkDriveSettings>();

		public int ServerPort { get; set; }

		public bool? IsPortOpeningEnable { get; set; }

		public bool? IsUseUpnp { get; set; }

		public bool? PushAgentEnabled { get; set; }

		public string PushServerAddress { get; set; }

		public string PushServerLogin { get; set; }

		public string PushServerPassword { get; set; }

		public bool? MulticastAllowed { get; set; }

		public string MulticastInterfaceMacAddress { get; set; }

		public bool IsServerRunNotAsSystem { get; set; }

		public Guid VersionId { get; set; }

		public ServerSettings()
		{
		}

		/// <summary>New settings of a server: with the secret key made for it.</summary>
		public ServerSettings(string secretKey)
		{
			SecretKey = secretKey;
		}

		/// <summary>The server's own secret key, made once with its first settings.</summary>
		public string SecretKey { get; set; }

		/// <summary>The edition of the server that saved these settings last.</summary>
		public string MacroscopEdition { get; set; }

		/// <summary>Whether the server hands its client update package to the clients (the configurator's setting).</summary>
		public bool IsClientAutoUpdateEnabled { get; set; }

		public GatewaySettings GatewaySettings { get; set; } = new GatewaySettings();

		public RTSPServerSettings RtspServerSettings { get; set; } = new RTSPServerSettings();

		/// <summary>The server's HTTPS certificate: its own (self-signed) until a client installs another.</summary>
		public Gardalor.Security.SslCertificate SslCertificate { get; set; } = Gardalor.Security.SslCertificate.CreateSelfSigned();

		/// <summary>Whether the server synchronizes the face module's persons with an external system (066).</summary>
		public bool IsExternalSystemDataSynchronizationEnabled { get; set; }

		/// <summary>The synchronizations' settings (JSON: a list of ExternalSystemDataSync.Settings.SynchronizationSettings).</summary>
		public string ExternalSystemDataSynchronizationSettingsJsonString { get; set; }

		/// <summary>Whether the server answers the Dortevik integration's HTTP requests (off until set).</summary>
		public bool IsDortevikIntegrationEnabled { get; set; }
	}

	/// <summary>
	/// The server's settings for the gateway: whether it sends push notifications to mobile clients, and whether
	/// the server may not work through the gateway, and whether clients may not reach it through the proxy (the
	/// server's start turns DebugFlags.GatewayEnabled/ProxyEnabled off then).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class GatewaySettings
	{
		public bool IsMobilePushEnabled { get; set; }

		public bool ForbidGateway { get; set; }

		public bool ForbidProxy { get; set; }

		/// <summary>
		/// The port the gateway (098's GatewayServerBuilder, which gets these settings) listens on; 0: no gateway.
		/// </summary>
		public int Port { get; set; }

		/// <summary>The processors' load (percent) up to which the gateway transcodes at full pace; null or 0: no limit.</summary>
		public int? CpuUsageLimit { get; set; }

		/// <summary>Pictures a second the gateway's picture streams send at most; null or 0: no limit.</summary>
		public int? FpsLimit { get; set; }

		/// <summary>The gateway's picture streams are made of every frame, not of the key frames only.</summary>
		public bool UsePFrames { get; set; }

		/// <summary>The picture sizes the gateway transcodes to, the nearest to the one a client asks for.</summary>
		public GatewayResolutionSettings HighResolution { get; set; } = new GatewayResolutionSettings(1024, 768);

		public GatewayResolutionSettings MiddleResolution { get; set; } = new GatewayResolutionSettings(640, 480);

		public GatewayResolutionSettings LowResolution { get; set; } = new GatewayResolutionSettings(320, 240);
	}
}
