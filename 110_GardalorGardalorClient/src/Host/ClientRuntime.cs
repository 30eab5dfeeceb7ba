// What the client's start (App, GardalorClientModule) and its live channels' controller and configuration holder call
// that no other file declares under these names, each doing what its name and its callers' (the only ones) use say, over
// the built classes that do the work.
global using DestinationCommandProcessor = ServerRoutingCommandProcessor;

namespace Gardalor.GardalorClient
{
	using System;
	using Gardalor.ClientServer;
	using Gardalor.Config;

	/// <summary>
	/// The device plug-ins' registry the client builds its direct channels' camera services from and reads the stream
	/// formats' capabilities of (the plug-in host, as 051's bridge takes it: PluginFactory.GetDeviceRegistry()).
	/// </summary>
	internal static class RtfrReferences
	{
		public static ServerPluginHost I
		{
			get { return PluginFactory.GetDeviceRegistry(); }
		}
	}

	/// <summary>
	/// The client's info channels to the servers of its configuration as the live channels' controller follows a
	/// change of the configuration (065's InfoChannel holds them): a server added gets its channel, a server removed
	/// has its channel stopped, and a channel moved to another server has its motion detection areas read again.
	/// </summary>
	internal static class InfoChannelsInitializeController
	{
		/// <summary>Raised when a channel's camera motion detection areas are to be read again (its server changed).</summary>
		public static event Action<Guid> CameraMotionDetectionAreasInvalidated;

		public static void EstablishInfoChannelForServer(Guid serverId, CommonConfig commonConfig, AuthInfo authInfo)
		{
			// A server added while the client runs: losing its channel later does not reload the client.
			InfoChannel.EstablishInfoChannelForServer(serverId, commonConfig, authInfo, false);
		}

		public static void RemoveInfoChannelForServerWithId(Guid serverId)
		{
			InfoChannel.StopInfoChannel(serverId);
		}

		public static MotionDetectionAreasInvalidation CreateCameraMotionDetectionAreasInvalidated(Guid channelId)
		{
			return new MotionDetectionAreasInvalidation(channelId);
		}

		/// <summary>The notice that a channel's camera motion detection areas are no longer valid.</summary>
		internal class MotionDetectionAreasInvalidation
		{
			private readonly Guid _channelId;

			public MotionDetectionAreasInvalidation(Guid channelId)
			{
				_channelId = channelId;
			}

			public void EventHandle()
			{
				CameraMotionDetectionAreasInvalidated?.Invoke(_channelId);
			}
		}
	}

	/// <summary>The client's log as its files call it: a named log, a warning, an exception (081's LoggerFactory).</summary>
	internal static class Log
	{
		public static IMcLogger For(string name)
		{
			return LoggerFactory.GetLogger(name);
		}

		public static void Warning(string message)
		{
			LoggerFactory.LogWarning(message);
		}

		public static void Exception(Exception exception, string message)
		{
			LoggerFactory.LogException(exception, message);
		}
	}

	/// <summary>A warning on a log (App's calls): IMcLogger has no level of its own for it; it goes as LoggerFactory.LogWarning writes one.</summary>
	internal static class McLoggerWarningExtensions
	{
		public static void LogWarning(this IMcLogger logger, string message)
		{
			logger.LogInfo(message);
		}
	}

	/// <summary>
	/// The timing of the client's start (App): Start notes the moment a named stage begins in the "Profile" log;
	/// WriteExeptions says whether the exceptions met while profiling are written too.
	/// </summary>
	internal static class Profile
	{
		public static bool WriteExeptions { get; set; }

		public static void Start(string name)
		{
			LoggerFactory.GetLogger("Profile").LogInfo(name + " started at " + DateTime.Now.ToString("HH:mm:ss.fff"));
		}
	}

	/// <summary>
	/// The client's local settings for one common configuration (read by ClientConfigHolder as the server's channels
	/// come in): the channels as this client takes them. No local settings are kept by a built part, so the
	/// server's channels are taken as they are.
	/// </summary>
	internal class LocalConfig
	{
		private CommonConfig _commonConfig;

		public void Initialize(CommonConfig commonConfig)
		{
			_commonConfig = commonConfig;
		}

		public ChannelsConfig ConstructLocalChannelsConfig(ChannelsConfig channelsConfig, bool fromServer)
		{
			return channelsConfig;
		}
	}
}

namespace Gardalor.GUI.Themes
{
	using System.Reflection;
	using System.Windows;

	/// <summary>
	/// The GUI SDK's look applied to the client's application (App, before its first window): the SDK's brushes and
	/// fonts (GUISDK.Themes.StyleDictionary) become the application's resources under their names; a resource the
	/// application already has keeps its value (the SDK's styles only extend the application's).
	/// </summary>
	internal static class GuiSdkStyleDictionary
	{
		public static void ApplyTemplates(Application application)
		{
			foreach (var field in typeof(global::GUISDK.Themes.StyleDictionary).GetFields(BindingFlags.Public | BindingFlags.Static))
				if (!application.Resources.Contains(field.Name))
					application.Resources[field.Name] = field.GetValue(null);
		}
	}
}

namespace Gardalor.RealTimeFrameProviding
{
	using Gardalor.Config;
	using Gardalor.Config.ConfigProviding;

	/// <summary>
	/// The camera service of a proxied channel the servers send by multicast (the client's live channels' controller).
	/// The multicast receivers (065's MulticastSwitchingProvider and its bases) are out of the build, so the channel's
	/// streams are taken from its servers as a unicast proxied channel's are: the path MulticastSwitchingProvider
	/// falls back to when multicast does not deliver.
	/// </summary>
	public class MulticastCameraServiceProvider : ProxyCameraServiceProvider
	{
		public MulticastCameraServiceProvider(IServerForChannelResolver serverForChannelResolver, IGeneralConfigParamsReader generalConfigParams,
			IMultiServerConfigReader multiServerConfigReader, ConnectionParameters conParams, SubStreamParameters[] subParams)
			: base(serverForChannelResolver, multiServerConfigReader, conParams, subParams, AuthInfo.GetCurrent())
		{
		}
	}
}
