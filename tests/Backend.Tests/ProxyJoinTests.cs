using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ConfigStorage.Requests;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    // The server's web session serves what the configuration storage's plug-in hands it (its ProxyAwareRequestProcessor
    // over the request manager): a proxied request that comes over HTTP is passed on to the server it names.
    [Collection("Environment.ExitCode")]
    public class ProxyJoinTests
    {
        private static readonly Guid ServerId = Guid.NewGuid();

        private sealed class OwnServer : ISingleServerConfigReader
        {
            public SingleServerConfig TryGetSingleServerConfig() => null;
            public Guid TryGetServerId() => ServerId;
        }

        private sealed class OwnServerModule : RegistrationModule
        {
            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<ISingleServerConfigReader>(new OwnServer());
                registry.RegisterInstance<ISingleServerConfigWriter>(new SingleServerConfigModifier(true));
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(new CommonConfig("system")));
            }
        }

        private sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
                registry.Register<ConfigStorageModule>();
                registry.Register<OwnServerModule>();
            }
        }

        private sealed class App : IChannelEvents
        {
            public IServiceLocator Locator;
            public void Construct(IServiceLocator serviceLocator) { Locator = serviceLocator; }
            public void Run(ApplicationTerminator appTerminator) { }
            public void Release() { Locator.Resolve<ClientServerMgr>().Dispose(); }
        }

        // The multi-server backup the plug-in gives the server (ConfigStoragePlugin.CreateCoreMembers).
        private sealed class Backup : IConfigStorageService
        {
            public CommonConfig GetConfig() => new CommonConfig("system");
            public void SaveConfig(CommonConfig config) { }
            public void SaveVideowallConfig(VideowallConfig config) { }
            public void SaveServerBytes(string path, byte[] data) { }
            public CommonConfig GetSingleUserConfig(AuthInfo authInfo, string connectedServerUrl, Guid connectedServerId) => null;
            public VideowallConfig GetVideowallConfig() => null;
            public byte[] GetServerFile(Guid serverId) => null;
            public void MakeBackup(CommonConfig newConfig) { }
        }

        private static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        [Fact]
        public void AProxiedRequestOverHttpIsPassedOnByThePluginsLocator()
        {
            // The other server: records the request and answers its storage address.
            var otherUrl = "http://127.0.0.1:" + FreePort() + "/";
            var received = new List<ServerRequest>();
            var other = new HttpListener();
            other.Prefixes.Add(otherUrl);
            other.Start();
            var otherThread = new Thread(() =>
            {
                try
                {
                    var context = other.GetContext();
                    using (var body = new MemoryStream())
                    {
                        context.Request.InputStream.CopyTo(body);
                        received.Add((ServerRequest)BinarySerializer.DeserializeSafe(body.ToArray()));
                    }
                    BinarySerializer.Serialize(context.Response.OutputStream, "http://127.0.0.1:8080/");
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // closed by the test
                }
            }) { IsBackground = true };
            otherThread.Start();

            var app = new App();
            var run = CameraServiceFactory.RunService<RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            var port = FreePort();
            var session = new AuthSession(port, 0, "test", null);
            try
            {
                // As the plug-in builds its locator and the server's session starts it.
                var locator = app.Locator;
                var host = locator.Resolve<IConfigServiceHost>();
                host.Initialize(new Backup(), null);
                session.StoreAuthResult(new ProxyAwareRequestProcessor(locator.Resolve<IRequestProcessorLocator>(),
                    locator.Resolve<IAuthorizator>(), locator.Resolve<IServiceInitializer>(), host));
                Assert.True(session.IsOpen());

                var request = new GetStorageUrlRequest(new ServerUrls("http://127.0.0.1:" + port + "/"), AuthInfo.CreateFromStrings("root", ""))
                {
                    IsProxy = true,
                    ProxyServerId = ServerId,
                    ProxyRedirectUrls = new ServerUrls(otherUrl),
                };
                Assert.Equal("http://127.0.0.1:8080/", ServerExecutor.Execute(request));
                var passedOn = Assert.Single(received);
                Assert.IsType<GetStorageUrlRequest>(passedOn);
                Assert.False(passedOn.IsProxy);
            }
            finally
            {
                session.Release();
                run.Stop();
                other.Close();
                otherThread.Join();
            }
        }
    }
}
