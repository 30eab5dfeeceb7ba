using System;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices.Commands;
using Xunit;

namespace Backend.Tests
{
    // Request access validation (AccessValidator): the user's group rights and the channel's forbidden groups, read
    // from the store's configuration or, while no store is attached, from this server's own configuration. The running
    // main server's request validator (RequestValidator: RequestAccessValidator, registered by 081's ConnectionModule)
    // reads the channels' forbidden groups from the store's configuration for live video, and lets a configuration
    // request through for a group that may configure or the super user only.
    public class ConfigStorageAccessTests
    {
        // Knows the users of a configuration by login (stands in for the server's authorizator, written elsewhere).
        private sealed class ConfigUsers : IAuthorizator
        {
            private readonly CommonConfig _config;
            public ConfigUsers(CommonConfig config) { _config = config; }
            public User TryGetAuthenticatedUser(AuthInfo authInfo) { return _config.Users.FirstOrDefault(u => u.Name == authInfo.UserName); }
            public AuthorizationResult AuthorizeUser(AuthInfo authInfo, ClientConnection clientData) { return new AuthorizationResult(); }
            public bool AuthenticateSuperUser(AuthInfo authInfo) { return authInfo.UserName == "root"; }
            public bool CanConfigure(AuthInfo authInfo) { return false; }
            public bool IsGrantedRtForUser(AuthInfo authInfo, Guid channelId) { return false; }
            public bool IsGrantedRtForUser(User user, Guid channelId) { return false; }
            public bool IsGrantedArchiveForUser(AuthInfo authInfo, Guid channelId) { return false; }
            public bool IsGrantedArchiveForUser(User user, Guid channelId) { return false; }
            public bool IsGrantedRtForGroup(UserGroup userGroup, Guid channelId) { return false; }
            public bool IsGrantedArchiveForGroup(UserGroup userGroup, Guid channelId) { return false; }
        }

        private sealed class OwnConfigReader : ISingleServerConfigReader
        {
            private readonly CommonConfig _config;
            public OwnConfigReader(CommonConfig config) { _config = config; }
            public SingleServerConfig TryGetSingleServerConfig() { return new SingleServerConfig(_config); }
            public Guid TryGetServerId() { return Guid.Empty; }
        }

        private sealed class OwnConfigService : IConfigService
        {
            public OwnConfigService(CommonConfig config) { SingleServerConfigReader = new OwnConfigReader(config); }
            public ISingleServerConfigReader SingleServerConfigReader { get; }
            public void HandleConfigUpdate(IConfigFileStorage configFileStorage, TimeSyncScheduler timeSyncScheduler) { }
        }

        private static AccessValidator Validator(out SecChannel channel, out UserGroup operators)
        {
            var config = new CommonConfig("system");
            channel = new SecChannel { Name = "cam" };
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
            operators = new UserGroup { Name = "Operators", CanPTZ = true };
            var guards = new UserGroup { Name = "Guards" };
            config.AddUser(new User { Name = "op", Group = operators });
            config.AddUser(new User { Name = "guard", Group = guards });
            var bindings = new ChannelBindings();
            bindings.ForbidRealTimeForGroup(guards);
            config.ChannelsBindings[channel.Id] = bindings;
            // No store attached yet (the synchronizer has not run): the server's own configuration answers.
            return new AccessValidator(new ConfigUsers(config), new VideowallService(), new OwnConfigService(config));
        }

        [Fact]
        public void ChannelAccessFollowsTheForbiddenGroupsOfTheServersOwnConfiguration()
        {
            var validator = Validator(out var channel, out _);
            var url = new ServerUrls("http://127.0.0.1:8080/");

            Assert.Null(validator.ValidateProxyRequest(new ProxyRequest(url, channel.Id, AuthInfo.CreateFromStrings("op", "")), null));
            Assert.IsType<GardalorException>(validator.ValidateProxyRequest(new ProxyRequest(url, channel.Id, AuthInfo.CreateFromStrings("guard", "")), null));
            Assert.IsType<IncorrectLoginOrPasswordException>(validator.ValidateProxyRequest(new ProxyRequest(url, channel.Id, AuthInfo.CreateFromStrings("nobody", "")), null));
        }

        [Fact]
        public void CommandsAndConfiguringNeedTheGroupsRight()
        {
            var validator = Validator(out var channel, out var operators);
            var op = AuthInfo.CreateFromStrings("op", "");

            Assert.Null(validator.ValidateChannelCommandRequest(op, new PtzCommand(channel.Id), null));
            Assert.IsType<ServerRequestErrorException>(validator.ValidateChannelCommandRequest(op, new SwitchManualRecCommand(channel.Id), null));

            var request = new ProxyRequest(new ServerUrls("http://127.0.0.1:8080/"), channel.Id, op);
            Assert.IsType<ServerRequestErrorException>(validator.ValidateConfigRequest(request, null));
            operators.CanConfigure = true;
            Assert.Null(validator.ValidateConfigRequest(request, null));
            request.AuthInfo = AuthInfo.CreateFromStrings("root", "");
            Assert.Null(validator.ValidateConfigRequest(request, null));
        }

        [Fact]
        public void TheRunningServersValidatorChecksLiveVideoAndConfiguringAgainstTheStore()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.SuperUser = "root";
                config.SuperPass = MD5Helper.MD5Hash("rootpass");
                var guards = new UserGroup { Name = "Guards" };
                config.AddUser(new User { Name = "guard", PassHash = MD5Helper.MD5Hash("pass"), Group = guards });
                config.AddUser(new User { Name = "admin", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Admins", CanConfigure = true } });
                var channel = Guid.NewGuid();
                var stored = ArchiveProvidingTests.RightsConfig(run);
                stored.ChannelsBindings[channel] = new ChannelBindings();
                stored.ChannelsBindings[channel].ForbiddenGroupsRT.Add(guards);

                var validator = run.Services.Resolve<RequestValidator>();
                var url = new ServerUrls("http://127.0.0.1:8080/");
                var guard = AuthInfo.CreateFromStrings("guard", MD5Helper.MD5Hash("pass"));
                var admin = AuthInfo.CreateFromStrings("admin", MD5Helper.MD5Hash("pass"));
                var root = AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("rootpass"));

                Assert.Null(validator.ValidateProxyRequest(new ProxyRequest(url, channel, admin), null));
                Assert.IsType<GardalorException>(validator.ValidateProxyRequest(new ProxyRequest(url, channel, guard), null));
                Assert.IsType<ServerRequestErrorException>(validator.ValidateConfigRequest(new ProxyRequest(url, channel, guard), null));
                Assert.Null(validator.ValidateConfigRequest(new ProxyRequest(url, channel, admin), null));
                Assert.Null(validator.ValidateConfigRequest(new ProxyRequest(url, channel, root), null));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
