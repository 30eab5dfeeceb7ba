using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Videowall.Videowall;
using Xunit;

namespace Backend.Tests
{
    // 065's client parts against the server's own request handling on 127.0.0.1.
    [Collection("Environment.ExitCode")]
    public class VideowallTests
    {
        internal sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
                registry.Register<ConfigStorageModule>();
            }
        }

        internal sealed class App : IChannelEvents
        {
            public readonly string Url;
            public readonly int Port;
            private Gardalor.ClientServer.ClientServerMgr _manager;

            public App()
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                Url = "http://127.0.0.1:" + Port + "/";
                listener.Stop();
            }

            public void Construct(IServiceLocator serviceLocator)
            {
                _manager = serviceLocator.Resolve<Gardalor.ClientServer.ClientServerMgr>();
                _manager.Start(Url);
            }

            public void Run(ApplicationTerminator appTerminator) { }
            public void Release() { _manager.Dispose(); }
        }

        [Fact]
        public void VideowallSyncGetsNoLayoutFromAServerWithoutTheVideowallLicence()
        {
            var app = new App();
            var run = CameraServiceFactory.RunService<RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                // The client's sync session (internal; made as ServiceFactory makes it) asks the server's store.
                var type = typeof(IVideowallConfigSync).Assembly.GetType("Gardalor.Videowall.Videowall.VideowallConfigSync");
                var sync = (IDisposable)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
                    null, new object[] { AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("secret")), app.Url }, null);
                try
                {
                    Assert.Null(type.GetMethod("LoadConfig").Invoke(sync, null));
                    Thread.Sleep(1200);
                    Assert.Null(type.GetMethod("GetCurrentConfig").Invoke(sync, null));
                }
                finally
                {
                    sync.Dispose();
                    // The poll loop sees the flag after its one-second pause.
                    Thread.Sleep(1500);
                }
            }
            finally
            {
                run.Stop();
            }
        }
    }
}
