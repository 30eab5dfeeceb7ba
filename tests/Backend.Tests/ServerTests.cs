using System;
using System.Collections.Generic;
using Xunit;

namespace Backend.Tests
{
    // The server's start path (ServiceStartup.Run): a ServiceWrapper around the application, run by
    // CameraServiceFactory.RunService with the root module; modules register, the application is
    // constructed and set going, and released when its run is terminated.
    public class ServerTests
    {
        public interface IReader { }
        public interface IController { }
        public sealed class Manager : IReader, IController { }
        public sealed class Consumer
        {
            public Consumer(IReader reader) { Reader = reader; }
            public IReader Reader { get; }
        }

        public sealed class ChildModule : RegistrationModule
        {
            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.Register<IReader, Manager>();
                registry.Register<IController, Manager>();
            }
        }

        public sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ChildModule>();
                registry.Register<ChildModule>();
            }

            public override void RegisterProcessors(ProcessorRegistry registry, ExecutionContext context)
            {
                registry.Register<Consumer>();
            }
        }

        private sealed class App : IChannelEvents
        {
            public readonly List<string> Steps = new List<string>();
            public IServiceLocator Locator;

            public void Construct(IServiceLocator serviceLocator) { Locator = serviceLocator; Steps.Add("construct"); }
            public void Run(ApplicationTerminator appTerminator) { Steps.Add("run"); appTerminator.Terminate(3, "done"); }
            public void Release() { Steps.Add("release"); }
        }

        [Fact]
        public void RunRegistersModulesOnceAndStartsThenReleasesTheWrappedApplication()
        {
            var app = new App();
            var wrapper = new ServiceWrapper(app, new ServiceInstaller("GalsaVel"));
            wrapper.Started += (s, e) => app.Steps.Add("started:" + ((ServiceWrapper)s).ServiceInstaller.ServiceName);
            wrapper.Stopped += (s, e) => app.Steps.Add("stopped");
            var run = CameraServiceFactory.RunService<RootModule>(wrapper, new CommandLineOptions(new[] { "Server.exe" }, true));

            run.Run();

            Assert.Equal(new[] { "construct", "run", "started:GalsaVel", "release", "stopped" }, app.Steps);
            Assert.Equal(2, run.Modules.Modules.Count);
            Assert.IsType<ChildModule>(run.Modules.Modules[0]);
            Assert.Equal(new[] { typeof(Consumer) }, run.Processors.ProcessorTypes);
            // One implementation bound under two contracts is one object, also for its dependants.
            var manager = app.Locator.Resolve<IReader>();
            Assert.Same(manager, app.Locator.Resolve<IController>());
            Assert.Same(manager, app.Locator.Resolve<Consumer>().Reader);
            Assert.Equal(3, Environment.ExitCode);
            Environment.ExitCode = 0;
        }

        public interface IMissing { }
        public sealed class NeedsMissing { public NeedsMissing(IMissing missing) { } }

        [Fact]
        public void AServiceNobodyRegisteredIsAnError()
        {
            var registry = new ServiceRegistry2();
            Assert.Null(registry.TryResolve<IMissing>());
            Assert.Throws<InvalidOperationException>(() => registry.Resolve<NeedsMissing>());
        }
    }
}
