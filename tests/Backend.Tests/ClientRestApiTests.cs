using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Rtsp.Requests;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Network.WebSockets;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    // The Client API's REST resources (/api/config/description, /api/channels/{id}/status): their resolvers as the
    // server's modules register them (ConnectionModule, ServiceModule), and the REST controller of the raw (HTTP)
    // request manager the ConnectionModule registers with the server's run, started on 127.0.0.1 (web-socket support:
    // Mono's listener takes no web sockets).
    [Collection("Environment.ExitCode")]
    public class ClientRestApiTests
    {
        // REST: the config description resolver answers only /api/config/description; its resource gives the
        // server's and the configuration's ids to a user who may configure, and is forbidden to others.
        private sealed class StoredConfig : Gardalor.ConfigProviding.ISingleServerConfigReader
        {
            public readonly CommonConfig Config = new CommonConfig();
            public readonly Guid ServerId = Guid.NewGuid();
            public Gardalor.ConfigProviding.SingleServerConfig TryGetSingleServerConfig() { return new Gardalor.ConfigProviding.SingleServerConfig(Config); }
            public Guid TryGetServerId() { return ServerId; }
        }

        [Fact]
        public void TheConfigDescriptionResourceIsResolvedByItsPathAndForbiddenToWhoMayNotConfigure()
        {
            var stored = new StoredConfig();
            var resolver = new ConfigDescriptionRestResourcesResolver(stored);
            Assert.False(resolver.TryResolveResourceByResourcePath("/api/config", out _));
            Assert.True(resolver.TryResolveResourceByResourcePath("/api/config/description", out var resource));

            resource.UserInfo = new Gardalor.Rest.User.UserInfo { Rights = new Gardalor.Rest.User.UserRights { CanConfigure = false } };
            Assert.Throws<Gardalor.Rest.Exceptions.RestForbiddenException>(() => resource.Get());
            resource.UserInfo.Rights.CanConfigure = true;
            var description = (Gardalor.ClientServer.Rest.Config.JsonObjects.RestConfigDescription)resource.Get();
            Assert.Equal(new[] { stored.ServerId, stored.Config.Id }, new[] { description.CurrentServerId, description.ConfigId });
        }

        // The Client API over 127.0.0.1: /api/config/description is answered by the REST controller through the
        // resolver the ConnectionModule registers, for a configured user's Basic credentials; a user who may not
        // configure is told it is forbidden (403 and the error's description), a request without credentials 401.
        private sealed class RestModule : RegistrationModule
        {
            public static readonly StoredConfig Stored = new StoredConfig();

            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(Stored.Config));
                registry.RegisterInstance<Gardalor.ConfigProviding.ISingleServerConfigReader>(Stored);
            }
        }

        private static HttpStatusCode GetAs(string user, string url, out string body)
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(
                        Encoding.UTF8.GetBytes(user + ":" + MD5Helper.MD5Hash("pass").ToLowerInvariant()));
                    body = client.DownloadString(url);
                }
                return HttpStatusCode.OK;
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                using (var reader = new System.IO.StreamReader(e.Response.GetResponseStream()))
                    body = reader.ReadToEnd();
                return ((HttpWebResponse)e.Response).StatusCode;
            }
        }

        [Fact]
        public void TheConfigDescriptionIsAnsweredOverRestToAConfiguredUserOnly()
        {
            var config = RestModule.Stored.Config;
            var admins = new UserGroup { CanConfigure = true };
            var viewers = new UserGroup();
            config.AddUserGroup(admins);
            config.AddUserGroup(viewers);
            config.AddUser(new User { Name = "anna", PassHash = MD5Helper.MD5Hash("pass"), Group = admins });
            config.AddUser(new User { Name = "olga", PassHash = MD5Helper.MD5Hash("pass"), Group = viewers });
            var app = new ClientServerRequestsTests.App(ClientServerRequestsTests.FreePort());
            var run = CameraServiceFactory.RunService<RestModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                Assert.Equal(HttpStatusCode.Unauthorized, HttpProcessorsTests.Get(app.Url + "api/config/description", out _));
                Assert.Equal(HttpStatusCode.OK, GetAs("anna", app.Url + "api/config/description", out var json));
                var description = Newtonsoft.Json.JsonConvert.DeserializeObject<Gardalor.ClientServer.Rest.Config.JsonObjects.RestConfigDescription>(json);
                Assert.Equal(new[] { RestModule.Stored.ServerId, config.Id }, new[] { description.CurrentServerId, description.ConfigId });
                Assert.Equal(HttpStatusCode.Forbidden, GetAs("olga", app.Url + "api/config/description", out var error));
                Assert.Contains("Resource is forbidden for user olga", error);
                Assert.Equal(HttpStatusCode.NotFound, GetAs("anna", app.Url + "api/config/nosuchresource", out _));
            }
            finally
            {
                run.Stop();
            }
        }

            private sealed class NoArchive : IVideoServerProvider
        {
            public Guid ServerUid => Guid.Empty;
            public ArchiveReader ArchiveReader => null;
        }

        // The Client API's "/api/channels/{id}/status" (ChannelRestResourceResolver, registered by ServiceModule): a
        // configured channel's live status for a user who may configure (a channel not running: each stream off, Ok),
        // forbidden to others.
        [Fact]
        public void ChannelStatusResourceGivesAConfiguredChannelsStreamsToAUserWhoMayConfigure()
        {
            ConfigStorageCommandsTests.AdminConfig();
            var secChannel = new SecChannel { Name = "cam" };
            ConfigStorageCommandsTests.Config.ChannelsConfig.AddChannel(ConfigStorageCommandsTests.Config.ChannelsConfig.RootSecObject, secChannel);
            var resolver = new ChannelRestResourceResolver(new NoArchive(), new ConfigStorageCommandsTests.RunningChannels(), new ConfigStorageCommandsTests.OwnServer());
            Assert.False(resolver.TryResolveResourceByResourcePath("/api/channels/" + secChannel.Id + "/other", out _));
            Assert.True(resolver.TryResolveResourceByResourcePath("/api/channels/" + secChannel.Id + "/status", out var resource));

            resource.UserInfo = new Gardalor.Rest.User.UserInfo { Rights = new Gardalor.Rest.User.UserRights { CanConfigure = false } };
            Assert.Throws<Gardalor.Rest.Exceptions.RestForbiddenException>(() => resource.Get());
            resource.UserInfo.Rights.CanConfigure = true;
            var status = (Gardalor.ClientServer.Rest.Channels.JsonObjects.RestChannelStatus)resource.Get();
            Assert.Equal(secChannel.Id, status.Id);
            Assert.Equal("cam", status.Name);
            Assert.Equal("Ok", status.Status);
            Assert.Contains(status.StreamsStatuses, stream => stream.StreamType == StreamTypes.Main && !stream.IsEnabled);
        }
    }
}
