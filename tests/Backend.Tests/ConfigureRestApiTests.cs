using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using ConfigStorage.StorageProviding;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    // The configuration's REST API (raw request "configure", 078's ConfigureRequestProcessor and ResourceResolver) and
    // the Client API's cameras (raw request "api") as the started server answers them on its port: an administrator's
    // HTTP Basic credentials (name : password hash) read the store's users and add one; wrong ones are refused (401); a
    // resource the code puts behind the licence refuses without it.
    [Collection("Environment.ExitCode")]
    public class ConfigureRestApiTests : IDisposable
    {
        private readonly bool _storeExisted = Directory.Exists(StoragePaths.ConfigStoragePath);

        public void Dispose()
        {
            if (!_storeExisted && Directory.Exists(StoragePaths.ConfigStoragePath))
                Directory.Delete(StoragePaths.ConfigStoragePath, true);
        }

        private class OwnStorage : IStorageService
        {
            public event Action AttachmentChanged { add { } remove { } }
            public bool IsStorageAvailable() => true;
            public StorageInfo GetStorageInfo() => StorageInfo.Empty;
            public void SaveStorageInfo(AuthInfo authInfo, StorageInfo storageInfo) { }
            public IServerConfigClient LoadStorageSettings() => null;
            public IServerConfigClient LoadStorageSettings(AuthInfo authInfo) => null;
            public IServerConfigClient LoadStorageSettings(AuthInfo authInfo, ServerUrls serverUrls) => null;
        }

        private static CommonConfig Own;

        // This server is the store; the server's own configuration (its users, whom the login checks) is the store's.
        private sealed class StorageModule : RegistrationModule
        {
            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<IStorageService>(new OwnStorage());
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(Own));
                registry.RegisterInstance<ISingleServerConfigReader>(new OwnServer());
            }
        }

        // This server's own configuration (the Client API's other resolver reads it).
        private sealed class OwnServer : ISingleServerConfigReader
        {
            public SingleServerConfig TryGetSingleServerConfig() => new SingleServerConfig(Own);
            public Guid TryGetServerId() => Own.Servers.First().Id;
        }

        private sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
                registry.Register<ConfigStorageModule>();
                registry.Register<StorageModule>();
            }
        }

        private sealed class App : IChannelEvents
        {
            public readonly string Url;
            public IServiceLocator Locator;
            private ClientServerMgr _manager;

            public App()
            {
                var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
                listener.Stop();
            }

            public void Construct(IServiceLocator serviceLocator)
            {
                Locator = serviceLocator;
                _manager = serviceLocator.Resolve<ClientServerMgr>();
                _manager.Start(Url);
            }

            public void Run(ApplicationTerminator appTerminator) { }
            public void Release() { _manager.Dispose(); }
        }

        private class OwnConfig : IConfigFileStorage
        {
            private readonly CommonConfig _config;
            public OwnConfig(CommonConfig config) { _config = config; }
            public CommonConfig GetConfig() => _config;
            public CommonConfig GetConfigFromFile() => _config;
            public VideowallConfig GetVideowallConfig() => null;
            public byte[] GetServerConfigBytes(Guid serverId) => null;
            public void SaveVideowallConfig(VideowallConfig videowallConfig) { }
            public void SaveFileBytes(string fileName, byte[] bytes) { }
            public void MakeBackup(CommonConfig newConfig) { }
        }

        private class NoMonitoring : IMonitoringInfoPusher
        {
            public Task<bool> TryPushMonitoringInfoAsync(CommonConfig commonConfig) => Task.FromResult(false);
        }

        private static HttpStatusCode Get(string url, string user, string passHash, out string body)
        {
            return Send("GET", null, url, user, passHash, out body);
        }

        private static HttpStatusCode Send(string method, string content, string url, string user, string passHash, out string body)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + passHash));
            if (content != null)
            {
                var bytes = Encoding.UTF8.GetBytes(content);
                request.ContentLength = bytes.Length;
                using (var stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    body = reader.ReadToEnd();
                    return response.StatusCode;
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                using (var response = (HttpWebResponse)ex.Response)
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    body = reader.ReadToEnd();
                    return response.StatusCode;
                }
            }
        }

        private static string PassHash = MD5Helper.MD5Hash("secret");

        // The started server over a store that keeps one server and an administrator ("admin", PassHash).
        private static void RunServer(Action<string, CommonConfig> requests)
        {
            var own = new CommonConfig("system") { SuperUser = "root", SuperPass = MD5Helper.MD5Hash("other") };
            own.AddServer(new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = 8080 } });
            var admins = new UserGroup { Name = "Admins", IsAdmin = true, CanConfigure = true };
            own.AddUserGroup(admins);
            own.AddUser(new User { Name = "admin", PassHash = PassHash, Group = admins });
            Own = own;

            var app = new App();
            var run = CameraServiceFactory.RunService<RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var store = app.Locator.Resolve<IConfigSynchronizer>();
                var settings = app.Locator.Resolve<ConnectionSettings>();
                store.SynchronizeServerConfig(new OwnConfig(own), new TimedServersConnections(), new VideowallLicenseChecker(settings), settings, new NoMonitoring());
                // Activates the store with this server in it (the older name of the store's activation).
                store.ConfigWriter.RemoveServerConfig(own.Servers.First().Id);
                requests(app.Url + "configure/", own);
            }
            finally
            {
                run.Stop();
            }
        }

        [Fact]
        public void AnAdministratorReadsAndAddsUsersAndWrongCredentialsAreRefused()
        {
            RunServer((url, own) =>
            {
                var admins = own.UserGroups.Single();
                var admin = own.Users.Single();
                string body;
                var status = Get(url + "users", "admin", PassHash, out body);
                Assert.True(status == HttpStatusCode.OK, status + " " + body);
                var user = Assert.Single(JArray.Parse(body));
                Assert.Equal("admin", (string)user["Login"]);
                Assert.Equal(admin.Id, (Guid)user["Id"]);

                // A user added through the API is kept in the store's configuration and read back.
                var added = Send("POST", "[{\"Login\":\"operator\",\"GroupId\":\"" + admins.Id + "\",\"NewPassword\":\"pass\"}]",
                    url + "users", "admin", PassHash, out body);
                Assert.True(added == HttpStatusCode.OK, added + " " + body);
                Assert.Equal(HttpStatusCode.OK, Get(url + "users", "admin", PassHash, out body));
                Assert.Equal(new[] { "admin", "operator" }, JArray.Parse(body).Select(u => (string)u["Login"]).OrderBy(n => n));

                Assert.Equal(HttpStatusCode.Unauthorized, Get(url + "users", "admin", MD5Helper.MD5Hash("wrong"), out body));
                // The super user (no configured user) may configure, as everywhere else.
                Assert.Equal(HttpStatusCode.OK, Get(url + "users", "root", MD5Helper.MD5Hash("other"), out body));

                // One user's full record is behind the licence (the REST API is a licensed feature): refused without it.
                Assert.Equal(HttpStatusCode.BadRequest, Get(url + "users/" + admin.Id, "admin", PassHash, out body));
                Assert.Contains("not available", (string)JObject.Parse(body)["ErrorMessage"]);
            });
        }

        [Fact]
        public void GroupsListAndMonitoringSettingsAnswerFromTheStoreAndOtherPathsAreNotFound()
        {
            RunServer((url, own) =>
            {
                string body;
                Assert.Equal(HttpStatusCode.OK, Get(url + "groups", "admin", PassHash, out body));
                Assert.Equal("Admins", (string)Assert.Single(JArray.Parse(body))["Name"]);

                var put = Send("PUT", "{\"MonitoringUrl\":\"http://127.0.0.1:9\",\"IncludeAllServers\":true,\"MonitoringPushIntervalSeconds\":30}",
                    url + "monitoring", "admin", PassHash, out body);
                Assert.True(put == HttpStatusCode.OK, put + " " + body);
                Assert.Equal(HttpStatusCode.OK, Get(url + "monitoring", "admin", PassHash, out body));
                Assert.Equal("http://127.0.0.1:9", (string)JObject.Parse(body)["MonitoringUrl"]);
                Assert.Equal(30, (int)JObject.Parse(body)["MonitoringPushIntervalSeconds"]);

                Assert.Equal(HttpStatusCode.NotFound, Get(url + "nothing", "admin", PassHash, out body));
                Assert.Equal(HttpStatusCode.NotFound, Get(url + "users/not-a-guid", "admin", PassHash, out body));
            });
        }

        // The Client API's cameras (raw request "api", 078's CameraResourceResolver): a camera the user's group may see
        // answers with its analytics settings from the server's configuration; one forbidden to it is refused (403).
        [Fact]
        public void ClientApiCamerasAnswerTheCamerasTheUserMaySee()
        {
            RunServer((url, own) =>
            {
                var api = url.Replace("configure/", "api/cameras/");
                var seen = new SecChannel { Name = "cam" };
                var hidden = new SecChannel { Name = "hidden" };
                foreach (var channel in new[] { seen, hidden })
                {
                    own.ChannelsConfig.AddChannel(own.ChannelsConfig.RootSecObject, channel);
                    own.ChannelsBindings[channel.Id] = new ChannelBindings();
                }
                own.ChannelsBindings[hidden.Id].ForbiddenGroupsRT.Add(own.UserGroups.Single());
                own.ChannelsBindings[hidden.Id].ForbiddenGroupsArchive.Add(own.UserGroups.Single());
                string body;
                Assert.True(Get(api + seen.Id, "admin", PassHash, out body) == HttpStatusCode.OK, body);
                Assert.False((bool)JObject.Parse(body)["AnalyticsSettings"]["PeopleCounterSettings"]["Enabled"]);
                Assert.Equal(HttpStatusCode.Forbidden, Get(api + hidden.Id, "admin", PassHash, out body));
                Assert.Equal(HttpStatusCode.NotFound, Get(api + Guid.NewGuid(), "admin", PassHash, out body));
            });
        }

        [Fact]
        public void EveryOtherResourceIsReachedAndRefusedWithoutTheLicenceOrItsAnalyst()
        {
            RunServer((url, own) =>
            {
                var id = Guid.NewGuid() + "/";
                string body;
                foreach (var path in new[] { "channels", "channels/" + id + "scenarios", "channels/" + id + "peoplecounter",
                    "servers", "servers/" + id + "channels", "secobjects", "viewprofiles", "devicemanufacturers", "groups/" + id,
                    "groups/" + id + "users" })
                {
                    Assert.Equal(HttpStatusCode.BadRequest, Get(url + path, "admin", PassHash, out body));
                    Assert.Contains("not available", (string)JObject.Parse(body)["ErrorMessage"]);
                }
                // The analysts' settings are the analyst plug-ins': one not installed here is refused as such, one that
                // an earlier test of this process registered (AnalystRegistry is the process's) by the licence check.
                foreach (var analyst in new[] { "facescomplete", "platescomplete", "queuecounter", "visitors" })
                {
                    Assert.Equal(HttpStatusCode.BadRequest, Get(url + "channels/" + id + analyst, "admin", PassHash, out body));
                    var message = (string)JObject.Parse(body)["ErrorMessage"];
                    Assert.True(message.Contains("is not installed on the server") || message.Contains("not available"), message);
                }
            });
        }
    }
}
