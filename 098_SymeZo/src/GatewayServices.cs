using System;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.ConfigProviding;
using Gardalor.RealTimeFrameProviding;

namespace SymeZo
{
    /// <summary>
    /// Sends a request to the server that holds its channel (the resolver the gateway's start sets finds it) and gives
    /// the server's first answer object.
    /// </summary>
    public sealed class GardalorCoreServerRequestSender : IDisposable
    {
        private static volatile IServerForChannelResolver _serverForChannelResolver;
        private readonly ServerRequest _request;

        public GardalorCoreServerRequestSender(ServerRequest request)
        {
            _request = request;
        }

        public static void SetServerForChannelResolver(IServerForChannelResolver serverForChannelResolver)
        {
            _serverForChannelResolver = serverForChannelResolver;
        }

        /// <summary>A request without an address goes to its channel's server.</summary>
        public object Send()
        {
            if (string.IsNullOrEmpty(_request.ServerUrl))
            {
                var resolver = _serverForChannelResolver;
                var server = resolver == null ? null : resolver.FindServerByChannel(_request.ChannelId);
                if (server == null)
                    throw new GardalorException("No server holds the channel " + _request.ChannelId);
                _request.SetServerUrls(new ServerUrls(EndpointFormatter.CreateServerUri(server.ServerNetworkInfo.Ip, server.Port)));
            }
            return ServerExecutor.Execute(_request);
        }

        /// <summary>The request holds nothing once sent.</summary>
        public void Dispose()
        {
        }
    }

    public static class UserExtensions
    {
        /// <summary>The user's credentials: the login and the password's hash.</summary>
        public static AuthInfo GetAuthInfo(this User user)
        {
            return AuthInfo.CreateFromStrings(user.Name, user.PassHash);
        }
    }

    /// <summary>The user the current thread answers a request for.</summary>
    public static class CurrentUserContext
    {
        [ThreadStatic]
        private static User _currentUser;

        public static User CurrentUser
        {
            get { return _currentUser; }
            set { _currentUser = value; }
        }
    }

    /// <summary>
    /// The command side of a gateway channel: the channel is another server's, so its commands (with the user's
    /// credentials) go to that server (ServerRoutingCommandProcessor over the channels' resolver).
    /// </summary>
    public class CommandProcessor : ServerCommandProcessor
    {
        public CommandProcessor(AuthInfo authInfo, IChannelsConfigReader channelsConfigReader)
        {
            Router = new ServerRoutingCommandProcessor(authInfo, channelsConfigReader.ServerForChannelResolver);
        }

        public ServerRoutingCommandProcessor Router { get; private set; }
    }

    public static class CommonConfigExtensions
    {
        /// <summary>The configuration's server of the id; null when it has none.</summary>
        public static SecServer GetServerOrNull(this CommonConfig config, Guid serverId)
        {
            return config.HasServer(serverId) ? config.GetServer(serverId) : null;
        }
    }

    /// <summary>The names the gateway's process is known by.</summary>
    internal static class GatewayInternalConstants
    {
        /// <summary>The mutex that keeps a second gateway from running on the computer.</summary>
        public const string GatewayMutexName = "SymeZo";
    }

    public static class SingleServerConfigReaderExtensions
    {
        /// <summary>The server's settings, when the reader reads the server's own files; else null.</summary>
        public static ServerSettings TryGetServerSettings(this ISingleServerConfigReader reader)
        {
            var modifier = reader as SingleServerConfigModifier;
            return modifier == null ? null : modifier.TryGetServerSettings();
        }
    }
}

namespace SymeZo.Modules.Configuration
{
    /// <summary>
    /// The gateway's configuration services over its common configuration: the channels and which server holds them,
    /// the users' authorization, the archive infos of the servers (the gateway runs no configuration storage, so it
    /// holds none).
    /// </summary>
    internal class ConfigurationModule : RegistrationModule
    {
        public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
        {
            registry.Register<IChannelsConfigReader, ChannelsConfigReader>();
            registry.Register<IServerForChannelResolver, ServerForChannelResolver>();
            registry.Register<IAuthorizator, Authorizator>();
            registry.Register<IAuthenticator, Authorizator>();
            registry.Register<IArchiveServerInfoSource, ArchiveServerInfoSource>();
        }
    }
}

namespace SymeZo.Modules.LocalConfigProviding
{
    /// <summary>
    /// The gateway's configuration comes from the server's local files (its backup of the common configuration, read
    /// by BackupConfigGetter; its settings and id, by the single server config reader SymeZoModule registers): this
    /// module registers nothing of its own.
    /// </summary>
    internal class LocalConfigProvidingModule : RegistrationModule
    {
    }
}

namespace SymeZo.Modules.Server.VideoProcessing
{
    /// <summary>The gateway's decoding of frames: the decoding service over the decoder factory (its frame sizes from the live channels).</summary>
    internal class VideoProcessingModule : RegistrationModule
    {
        public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
        {
            registry.Register<Gardalor.ICameraStreamsSource, LiveCameraStreamsSource>();
            registry.Register<IDecoderFactory, DecoderFactory>();
            registry.Register<FrameDecodingService, FrameServiceFactory>();
        }
    }
}
