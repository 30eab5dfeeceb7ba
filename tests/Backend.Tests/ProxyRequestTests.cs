using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ConfigStorage.RequestProcessors;
using ConfigStorage.Requests;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    // A proxy server passes a client's request on to the server it names (ProxyRedirectUrls) and hands that server's
    // answer back: the request the proxy answers is the ProxyServerStreamedRequest its parameters carry. The server's
    // web session serves what the configuration storage's plug-in hands it (its ProxyAwareRequestProcessor over the
    // request manager): a proxied request that comes over HTTP is passed on to the server it names.
    public class ProxyRequestTests
    {
        private static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        // The other server: keeps the requests it gets and answers each with the objects given (status 500 for an exception).
        private static HttpListener OtherServer(string url, List<ServerRequest> received, params object[] answer)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    try
                    {
                        using (var body = new MemoryStream())
                        {
                            context.Request.InputStream.CopyTo(body);
                            received.Add((ServerRequest)BinarySerializer.DeserializeSafe(body.ToArray()));
                        }
                        if (answer.Length == 1 && answer[0] is Exception)
                            context.Response.StatusCode = 500;
                        foreach (var item in answer)
                            BinarySerializer.Serialize(context.Response.OutputStream, item);
                        context.Response.Close();
                    }
                    catch (IOException)
                    {
                        // The proxy closed a command's connection without reading an answer.
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static T Proxied<T>(T processor, ServerRequest request, string otherUrl) where T : ChannelHandle
        {
            request.IsProxy = true;
            request.ProxyRedirectUrls = new ServerUrls(otherUrl);
            processor.SetParameters(new RequestParameters(null, null, null, null, null, request.AuthInfo,
                new ProxyServerStreamedRequest(request.ServerUrls, request.ChannelId, request.AuthInfo, request)));
            return processor;
        }

        private static Guid Reversed(Guid id) => new Guid(id.ToByteArray().Reverse().ToArray());

        [Fact]
        public void ProxiedRequestsArePassedOnAndTheOtherServersAnswerHandedBack()
        {
            var otherUrl = $"http://127.0.0.1:{FreePort()}/";
            var received = new List<ServerRequest>();
            var other = OtherServer(otherUrl, received, "http://127.0.0.1:8080/", 42);
            try
            {
                var auth = AuthInfo.CreateFromStrings("root", "");
                // A command: passed on, no longer a proxy request, with its ids as the proxy names them there.
                var infoChannelId = Guid.NewGuid();
                var previousId = Guid.NewGuid();
                var subscribe = new SubscribeEventsRequest("http://127.0.0.1:1/", infoChannelId, null, null, previousId, auth);
                Assert.Empty(Proxied(new ProxyServerCommandProcessor(), subscribe, otherUrl).Process(subscribe));
                var passedOn = (SubscribeEventsRequest)received.Single();
                Assert.False(passedOn.IsProxy);
                Assert.Equal(otherUrl, passedOn.ServerUrl);
                Assert.Equal(Reversed(subscribe.Id), passedOn.Id);
                Assert.Equal(Reversed(infoChannelId), passedOn.InfoChannelId);
                Assert.Equal(Reversed(previousId), passedOn.PreviousRequestId);

                // A request for data: the other server's answer comes back as it wrote it.
                var ask = new GetStorageUrlRequest(new ServerUrls("http://127.0.0.1:1/"), auth);
                var answer = Proxied(new ProxyServerStreamedRequestProcessor(), ask, otherUrl).Process(ask);
                using (var bytes = new MemoryStream(answer.Cast<SerializedResponseData>().SelectMany(d => d.Bytes).ToArray()))
                {
                    Assert.Equal("http://127.0.0.1:8080/", BinarySerializer.DeserializeSafe(bytes));
                    Assert.Equal(42, BinarySerializer.DeserializeSafe(bytes));
                }
            }
            finally
            {
                other.Close();
            }
        }

        [Fact]
        public void TheOtherServersErrorIsThrownBackForACommand()
        {
            var otherUrl = $"http://127.0.0.1:{FreePort()}/";
            var other = OtherServer(otherUrl, new List<ServerRequest>(), new IncorrectLoginOrPasswordException("wrong password"));
            try
            {
                var subscribe = new SubscribeEventsRequest("http://127.0.0.1:1/", Guid.NewGuid(), null, null, Guid.Empty,
                    AuthInfo.CreateFromStrings("root", ""));
                var error = Assert.Throws<IncorrectLoginOrPasswordException>(
                    () => Proxied(new ProxyServerCommandProcessor(), subscribe, otherUrl).Process(subscribe));
                Assert.Equal("wrong password", error.Message);
            }
            finally
            {
                other.Close();
            }
        }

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
