using System;
using System.Diagnostics;
using System.IO;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices.Commands;
using Xunit;

namespace Backend.Tests
{
    // 065's client command processors (issue 27, part cli17) against the running server.
    [Collection("Environment.ExitCode")]
    public class Cli17Tests
    {
        [Serializable]
        [GardalorSerializable]
        public class DeviceCommand : CameraCommand
        {
            public DeviceCommand(Guid channelId) : base(channelId)
            {
            }
        }

        // The proxy command processor (the one the client's channels controller makes for a proxied channel) sends a
        // camera command to the channel's server too, where the plain routing processor hands it to the channel's own
        // device: the server (this running one) refuses it without a licence, one logged failure; the plain router
        // sends nothing to a server.
        [Fact]
        public void TheProxyProcessorSendsCameraCommandsToTheChannelsServer()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            var log = new StringWriter();
            var writer = TextWriter.Synchronized(log);
            var listener = new TextWriterTraceListener(writer);
            try
            {
                ServerRuns.WaitForStart(run);
                run.Services.Resolve<ICommonConfigReader>().GetCommonConfig().AddUser(
                    new User { Name = "op", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators", CanPTZ = true } });
                var port = run.Services.Resolve<ISingleServerConfigReader>().GetServerPort();
                var config = new CommonConfig();
                var server = new SecServer { Name = "proxy", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = port } };
                config.AddServer(server);
                var channel = Guid.NewGuid();
                config.ChannelsBindings[channel] = new ChannelBindings { ServerId = server.Id };
                var resolver = new Gardalor.Config.ConfigProviding.ServerForChannelResolver(new CommonConfigHolder(config));
                var auth = AuthInfo.CreateFromStrings("op", MD5Helper.MD5Hash("pass"));
                Trace.Listeners.Add(listener);

                new ServerRoutingCommandProcessor(auth, resolver).ExecCommand(new DeviceCommand(channel), false);
                Assert.DoesNotContain("Ошибка выполнения команды.", Text(listener, writer, log));

                new ProxyCommandProcessor(auth, resolver).ExecCommand(new DeviceCommand(channel), false);
                var text = Text(listener, writer, log);
                Assert.Single(System.Text.RegularExpressions.Regex.Matches(text, "Ошибка выполнения команды."));
                Assert.Contains("WebException", text);
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        private static string Text(TraceListener listener, TextWriter writer, StringWriter log)
        {
            listener.Flush();
            lock (writer)
                return log.ToString();
        }
    }
}
