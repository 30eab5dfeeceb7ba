using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    // The server's start path (ServiceStartup.Run, build/Server's Main): a ServiceWrapper around the application, run by
    // CameraServiceFactory.RunService with the root module; modules register, the application is constructed and set
    // going, and released when its run is terminated. The main server runs so: the ServerHost in its ServiceWrapper over
    // SingleServerConfigModule's modules. With no licence key (the dongle stand-ins find none) the server's own start sets
    // the state Failed; its client-server port still answers, and the run stops and releases the host.
    [Collection("Environment.ExitCode")]
    public class ServerStartTests
    {
        [Fact]
        public void ServerStartsWithoutAKeyAnswersOnItsPortAndStops()
        {
            var host = new ServerHost();
            var wrapper = new ServiceWrapper(host, new ServiceInstaller("GalsaVel"));
            var stopped = false;
            wrapper.Stopped += (s, e) => stopped = true;
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(wrapper, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                Assert.Equal(Gardalor.ServerStates.Failed, state.GetServerState());

                var port = run.Services.Resolve<ISingleServerConfigReader>().GetServerPort();
                // The client-server port opens on the start's own thread, which on a loaded machine may come after the
                // state is set: a refused connection is tried again for up to 10 s.
                string answer = null;
                for (var i = 0; answer == null; i++)
                {
                    try
                    {
                        using (var client = new WebClient())
                            answer = client.DownloadString("http://127.0.0.1:" + port + "/websocketsupport");
                    }
                    catch (WebException) when (i < 100)
                    {
                        Thread.Sleep(100);
                    }
                }
                Assert.Contains("<IsWebSocketSupported>false</IsWebSocketSupported>", answer);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
            Assert.True(stopped);
        }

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

        // A start step of the server (InitializeServices): the additional software folders of the old layout move to
        // the updates folder; a folder already there is kept and its old copy removed.
        [Fact]
        public void StartMovesTheOldAdditionalSoftwareFoldersToTheUpdatesFolder()
        {
            var oldRoot = AppPaths.AdditionalSoftComponentsDirectoryPath;
            var newRoot = AppPaths.GetAdditionalSoftUpdatesDirectoryPath();
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(oldRoot, "Folder01", "sub"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(oldRoot, "Folder01", "sub", "a.txt"), "old");
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(oldRoot, "Folder02"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(oldRoot, "Folder02", "b.txt"), "old");
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(newRoot, "Folder02"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(newRoot, "Folder02", "b.txt"), "new");
            try
            {
                LegacyFolderMigrator.RemoveAdditionalSoftComponents();

                Assert.Equal("old", System.IO.File.ReadAllText(System.IO.Path.Combine(newRoot, "Folder01", "sub", "a.txt")));
                Assert.Equal("new", System.IO.File.ReadAllText(System.IO.Path.Combine(newRoot, "Folder02", "b.txt")));
                Assert.False(System.IO.Directory.Exists(System.IO.Path.Combine(oldRoot, "Folder01")));
                Assert.False(System.IO.Directory.Exists(System.IO.Path.Combine(oldRoot, "Folder02")));
            }
            finally
            {
                System.IO.Directory.Delete(oldRoot, true);
                System.IO.Directory.Delete(newRoot, true);
            }
        }
    }
}
