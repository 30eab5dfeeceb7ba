using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Rtsp.Requests;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.Network.WebSockets;
using Xunit;

namespace Backend.Tests
{
    // The server's request manager (ClientServerMgr) as the ConnectionModule registers it with the server's run:
    // started on 127.0.0.1, it answers each raw (HTTP) or binary request with the processor registered for the
    // request's name or type, once the server's authorizator lets it through (web-socket support: Mono's listener takes
    // no web sockets); as the request processor locator the config-storage plug-in decorates, it hands a request to its
    // processor. Also the request processors' counts the server's overload check reads. RootModule, App, FreePort and
    // Run serve other request tests.
    [Collection("Environment.ExitCode")]
    public class ClientServerRequestsTests
    {
        internal sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
            }
        }

        internal sealed class App : IChannelEvents
        {
            public readonly string Url;
            public ClientServerMgr Manager;
            public IServiceLocator Locator;

            public App(int port) { Url = "http://127.0.0.1:" + port + "/"; }

            public void Construct(IServiceLocator serviceLocator)
            {
                Locator = serviceLocator;
                Manager = serviceLocator.Resolve<ClientServerMgr>();
                Manager.Start(Url);
            }

            public void Run(ApplicationTerminator appTerminator) { }
            public void Release() { Manager.Dispose(); }
        }

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // Binary requests: a client's command (a ServerRequest POSTed by CommandServerFacade) reaches the server's
        // request manager on 127.0.0.1; a request type that no registered processor serves is answered 404.
        [Fact]
        public void AServerRequestWithNoRegisteredProcessorIsAnswered404()
        {
            var app = new App(FreePort());
            var run = CameraServiceFactory.RunService<RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var request = new ExitMulticastRequest(app.Url, Guid.NewGuid(), AuthInfo.CreateFromStrings("root", ""), StreamTypes.Main, Guid.NewGuid());
                var refused = Assert.Throws<WebException>(() => CommandServerFacade.ExecuteCommand(request));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)refused.Response).StatusCode);
            }
            finally
            {
                run.Stop();
            }
        }

        // Authorisation of binary requests: the server's authorizator (here the ONVIF one, over the server's own
        // authorizator on a configuration with no users) lets through only credentials it knows, after which the
        // processor applies its own rule.
        private sealed class OnvifModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<IAuthorizator>(new OnvifAuthorizator(new Authorizator(new CommonConfigHolder(new CommonConfig())), new OnvifServerSettings(true, "secret")));
            }
        }

        [Fact]
        public void ABinaryRequestPassesAuthorisationOnlyWithKnownCredentialsThenItsProcessorRules()
        {
            var app = new App(FreePort());
            var run = CameraServiceFactory.RunService<OnvifModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var wrongPassword = new CheckCanConfigureCommand(app.Url, AuthInfo.CreateFromStrings("onvif", MD5Helper.MD5Hash("guess")));
                var refused = Assert.Throws<WebException>(() => CommandServerFacade.ExecuteCommand(wrongPassword));
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);

                // The ONVIF account is known (its password hash in either case) but may not configure the server.
                var onvif = new CheckCanConfigureCommand(app.Url, AuthInfo.CreateFromStrings("onvif", MD5Helper.MD5Hash("secret").ToLowerInvariant()));
                var denied = Assert.Throws<ServerAccessDeniedException>(() => CommandServerFacade.ExecuteCommand(onvif));
                Assert.Equal("CheckCanConfigureRequestProcessor", denied.Message);
                // A request whose processor asks nothing more of the user is answered with its data.
                Assert.Equal("We do not have SAU", ServerExecutor.Execute(new SAUAddressRequest(app.Url, onvif.AuthInfo)));
            }
            finally
            {
                run.Stop();
            }
        }

        // The server's own authorizator as the ConnectionModule registers it, over the configuration the server
        // works with: a configured user's request is answered, a wrong password is refused (401); the user's group
        // is refused the channels it is forbidden (live and archive apart), the super user none; a blocked user is
        // told so.
        private sealed class ConfiguredModule : RegistrationModule
        {
            public static readonly CommonConfig Config = new CommonConfig { SuperUser = "root", SuperPass = MD5Helper.MD5Hash("rootpass") };

            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(Config));
            }
        }

        [Fact]
        public void AConfiguredUserIsAnsweredAndRefusedTheChannelsItsGroupIsForbidden()
        {
            var group = new UserGroup { CanConfigure = true };
            ConfiguredModule.Config.AddUserGroup(group);
            ConfiguredModule.Config.AddUser(new User { Name = "anna", PassHash = MD5Helper.MD5Hash("pass"), Group = group });
            ConfiguredModule.Config.AddUser(new User { Name = "boris", PassHash = MD5Helper.MD5Hash("pass"), Group = group, IsBlocked = true });
            var forbidden = Guid.NewGuid();
            ConfiguredModule.Config.ChannelsBindings[forbidden] = new ChannelBindings();
            ConfiguredModule.Config.ForbidRTchannel(forbidden, group);
            var app = new App(FreePort());
            var run = CameraServiceFactory.RunService<ConfiguredModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var anna = AuthInfo.CreateFromStrings("anna", MD5Helper.MD5Hash("pass").ToLowerInvariant());
                CommandServerFacade.ExecuteCommand(new CheckCanConfigureCommand(app.Url, anna));
                var refused = Assert.Throws<WebException>(() => CommandServerFacade.ExecuteCommand(new CheckCanConfigureCommand(app.Url, AuthInfo.CreateFromStrings("anna", MD5Helper.MD5Hash("guess")))));
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);

                var authorizator = app.Locator.Resolve<IAuthorizator>();
                var root = AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("rootpass"));
                Assert.Equal(new[] { false, true, true, true }, new[] { authorizator.IsGrantedRtForUser(anna, forbidden),
                    authorizator.IsGrantedArchiveForUser(anna, forbidden), authorizator.IsGrantedRtForUser(anna, Guid.NewGuid()), authorizator.IsGrantedRtForUser(root, forbidden) });
                Assert.Equal(AuthStatus.UserBlocked, authorizator.AuthorizeUser(AuthInfo.CreateFromStrings("boris", MD5Helper.MD5Hash("pass")), null).AuthStatus);
                Assert.Equal(AuthStatus.Authorized, authorizator.AuthorizeUser(root, null).AuthStatus);
            }
            finally
            {
                run.Stop();
            }
        }

        internal sealed class ConfigModule : RegistrationModule
        {
            public static CommonConfig Config;

            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(Config));
                registry.Register<IGeneralConfigParamsReader, GeneralConfigParamsReader>();
            }
        }

        internal static T Run<T>(CommonConfig config, Func<string, T> request)
        {
            ConfigModule.Config = config;
            var app = new App(FreePort());
            var run = CameraServiceFactory.RunService<ConfigModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                return request(app.Url);
            }
            finally
            {
                run.Stop();
            }
        }

        // A client may learn which configuration the server holds before it logs in, but the request needs the
        // licence, which is not joined to requests: it is refused (403), whatever the credentials.
        [Fact]
        public void TheConfigurationInfoRequestStaysBehindTheLicenceCheck()
        {
            var config = new CommonConfig { Id = Guid.NewGuid(), RevId = Guid.NewGuid(), TimeStamp = new DateTime(2026, 1, 2, 3, 4, 5) };
            var refused = Run(config, url => Assert.Throws<WebException>(() => ServerExecutor.Execute(new ServerConfigurationInfoRequest(url, AuthInfo.CreateFromStrings("nobody", "x")))));
            Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
        }

        private sealed class CountReadingProcessor : SingleObjectRequestProcessor<SAUAddressRequest, int>
        {
            public bool Fail;

            protected override int ProcessAndGetResult(SAUAddressRequest request)
            {
                if (Fail)
                    throw new InvalidOperationException("request failed");
                return StreamedRequestProcessor<SAUAddressRequest, int>.ActiveSRProcessors;
            }
        }

        [Fact]
        public void ProcessorIsCountedWhileItAnswersAndOnceStarted()
        {
            StreamedRequestProcessor<SAUAddressRequest, int>.SRProcessorsCounter = 0;
            var request = new SAUAddressRequest("http://127.0.0.1:1", null);

            var answer = new CountReadingProcessor().Process(request);

            Assert.Equal(1, (int)answer[0]);
            Assert.Equal(0, StreamedRequestProcessor<SAUAddressRequest, int>.ActiveSRProcessors);
            Assert.Throws<InvalidOperationException>(() => new CountReadingProcessor { Fail = true }.Process(request));
            Assert.Equal(0, StreamedRequestProcessor<SAUAddressRequest, int>.ActiveSRProcessors);
            Assert.Equal(2, StreamedRequestProcessor<SAUAddressRequest, int>.SRProcessorsCounter);
        }

        private sealed class LocatorModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(new CommonConfig()));
                registry.Register<IGeneralConfigParamsReader, GeneralConfigParamsReader>();
            }
        }

        private sealed class LocatorApp : IChannelEvents
        {
            public IRequestProcessorLocator Locator;

            public void Construct(IServiceLocator serviceLocator)
            {
                Locator = serviceLocator.Resolve<ClientServerMgr>();
            }

            public void Run(ApplicationTerminator appTerminator) { }
            public void Release() { }
        }

        // A request reaches the processor its module registered for its type, through the locator; a request of
        // a type no processor is registered for gets none.
        [Fact]
        public void ARequestReachesItsRegisteredProcessorThroughTheLocator()
        {
            var app = new LocatorApp();
            var run = CameraServiceFactory.RunService<LocatorModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var request = new SetOrGetTimeRequest("http://127.0.0.1:1/", AuthInfo.CreateFromStrings("anna", "x"),
                    SetOrGetTimeRequest.SetOrGetTimeAction.Get, 0);
                var before = DateTime.UtcNow;
                var answer = app.Locator.ProcessRequestDirect(request).Process(request);
                var status = (SetOrGetTimeRequest.McTimeStatus)Assert.Single(answer);
                Assert.InRange(new DateTime(status.UtcTicks, DateTimeKind.Utc), before, DateTime.UtcNow);

                var unregistered = new ProxyServerStreamedRequest(new ServerUrls("http://127.0.0.1:1/"), Guid.NewGuid(), null, request);
                Assert.Null(app.Locator.ProcessRequestDirect(unregistered));
            }
            finally
            {
                run.Stop();
            }
        }
    }
}
