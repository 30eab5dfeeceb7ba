using System;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Xunit;

namespace Backend.Tests
{
    // The server's request manager as the request processor locator the config-storage plug-in decorates.
    [Collection("Environment.ExitCode")]
    public class RequestLocatorTests
    {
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

        private sealed class App : IChannelEvents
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
            var app = new App();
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
