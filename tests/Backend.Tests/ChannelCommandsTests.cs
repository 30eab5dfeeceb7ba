using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientSession;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices.Commands;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Channel commands: 065's client side (ServerCommandSender, one a server, as ServerRoutingCommandProcessor makes
    // it; the routing and proxy command processors) and 081's client command processors the main server registers
    // (ChannelModule, ConnectionModule), against the running server (as ServerStartTests runs it). A request whose
    // processor needs the licence is refused over HTTP without a key; the server's request locator (ClientServerMgr, as
    // a proxying locator calls it) hands the same request to its processor, which the user's rights are checked by
    // (RequestAccessValidator).
    [Collection("Environment.ExitCode")]
    public class ChannelCommandsTests
    {
        // An event command waits for its batch (sent within a second, as one MultipleCommandsRequest); another command
        // goes at once on the sender's executor (as a ChannelCommandRequest). Without a licence the server refuses both
        // (403): the sender logs each failure and throws nothing to its caller.
        [Fact]
        public void EventCommandsGoInABatchAndOtherCommandsAtOnceAndTheServersRefusalIsLogged()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            var log = new StringWriter();
            var writer = TextWriter.Synchronized(log);
            var listener = new TextWriterTraceListener(writer);
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.AddUser(new User { Name = "op", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators", CanPTZ = true } });
                var op = AuthInfo.CreateFromStrings("op", MD5Helper.MD5Hash("pass"));
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";

                var type = typeof(GenerateEventCommand).Assembly.GetType("ServerCommandSender");
                var sender = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { new ServerUrls(url), op }, null);
                var executeAsync = type.GetMethod("ExecuteCommandAsync");
                Trace.Listeners.Add(listener);
                for (var i = 0; i < 3; i++)
                    executeAsync.Invoke(sender, new object[] { new GenerateEventCommand(CoreEvent.CreateSystemEvent(null, null, EventCategories.System)) });
                executeAsync.Invoke(sender, new object[] { new PtzCommand(Guid.Empty) });

                string text = "";
                for (var i = 0; i < 300 && !(text.Contains("Ошибка выполнения команды.") && text.Contains("Ошибка выполнения MultipleCommandsRequest.")); i++)
                {
                    Thread.Sleep(100);
                    listener.Flush();
                    lock (writer)
                        text = log.ToString();
                }
                // One failure for the single command, one for the whole batch of three.
                Assert.Single(Occurrences(text, "Ошибка выполнения команды."));
                Assert.Single(Occurrences(text, "Ошибка выполнения MultipleCommandsRequest."));
                // (403 Forbidden from this server.)
                Assert.Contains("WebException", text);
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // The client's command routing (ServerRoutingCommandProcessor over the configuration's ServerForChannelResolver,
        // as the client's channels manager makes it): a manual recording switch goes to the channel's server and to its
        // reserve server; a command to channels on two servers is split into one copy a server, the original left
        // whole. Each server (two configured servers, both this running server) refuses it without a licence: one
        // logged failure a request.
        [Fact]
        public void CommandsAreRoutedToTheServersOfTheirChannelsAndToTheReserveServerForRecording()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            var log = new StringWriter();
            var writer = TextWriter.Synchronized(log);
            var listener = new TextWriterTraceListener(writer);
            try
            {
                var state = ServerRuns.WaitForStart(run);
                run.Services.Resolve<ICommonConfigReader>().GetCommonConfig().AddUser(
                    new User { Name = "op", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators", CanPTZ = true } });
                var port = run.Services.Resolve<ISingleServerConfigReader>().GetServerPort();
                // The client's own view of the system: two servers, both at this server's address.
                var config = new CommonConfig();
                var first = new SecServer { Name = "first", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = port } };
                var second = new SecServer { Name = "second", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = port } };
                config.AddServer(first);
                config.AddServer(second);
                Guid channelA = Guid.NewGuid(), channelB = Guid.NewGuid();
                config.ChannelsBindings[channelA] = new ChannelBindings { ServerId = first.Id, ReservedServerId = second.Id };
                config.ChannelsBindings[channelB] = new ChannelBindings { ServerId = second.Id };
                var configReader = new CommonConfigHolder(config);

                var router = new ServerRoutingCommandProcessor(AuthInfo.CreateFromStrings("op", MD5Helper.MD5Hash("pass")),
                    new Gardalor.Config.ConfigProviding.ServerForChannelResolver(configReader));
                Trace.Listeners.Add(listener);
                router.ExecCommand(new SwitchManualRecCommand(channelA), false);
                Assert.Equal(2, Occurrences(Text(listener, writer, log), "Ошибка выполнения команды.").Length);

                var ptz = new PtzCommand(channelA);
                ptz.ChannelIds.Add(channelB);
                router.ExecCommand(ptz, false);
                Assert.Equal(4, Occurrences(Text(listener, writer, log), "Ошибка выполнения команды.").Length);
                Assert.Equal(new[] { channelA, channelB }, ptz.ChannelIds);
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // A manual recording switch for two channels on two servers that share one reserve server goes once to each
        // server, the reserve server's copy listing both channels; the original command is left whole.
        [Fact]
        public void ARecordingSwitchForChannelsSharingAReserveServerGoesOnceToEachServer()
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
                    new User { Name = "op", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators" } });
                var port = run.Services.Resolve<ISingleServerConfigReader>().GetServerPort();
                var config = new CommonConfig();
                var first = new SecServer { Name = "first", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = port } };
                var second = new SecServer { Name = "second", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = port } };
                var reserve = new SecServer { Name = "reserve", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = port } };
                config.AddServer(first);
                config.AddServer(second);
                config.AddServer(reserve);
                Guid channelA = Guid.NewGuid(), channelB = Guid.NewGuid();
                config.ChannelsBindings[channelA] = new ChannelBindings { ServerId = first.Id, ReservedServerId = reserve.Id };
                config.ChannelsBindings[channelB] = new ChannelBindings { ServerId = second.Id, ReservedServerId = reserve.Id };
                var router = new ServerRoutingCommandProcessor(AuthInfo.CreateFromStrings("op", MD5Helper.MD5Hash("pass")),
                    new Gardalor.Config.ConfigProviding.ServerForChannelResolver(new CommonConfigHolder(config)));
                Trace.Listeners.Add(listener);

                var command = new SwitchManualRecCommand(channelA);
                command.ChannelIds.Add(channelB);
                router.ExecCommand(command, false);

                Assert.Equal(3, Occurrences(Text(listener, writer, log), "Ошибка выполнения команды.").Length);
                Assert.Equal(new[] { channelA, channelB }, command.ChannelIds);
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

        private static int[] Occurrences(string text, string what)
        {
            var found = new System.Collections.Generic.List<int>();
            for (var at = text.IndexOf(what, StringComparison.Ordinal); at >= 0; at = text.IndexOf(what, at + 1, StringComparison.Ordinal))
                found.Add(at);
            return found.ToArray();
        }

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

        [Fact]
        public void TheRunningServerTakesAClientsChannelCommandAndChecksTheUsersRights()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.AddUser(new User { Name = "op", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators", CanPTZ = true } });
                config.AddUser(new User { Name = "guard", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Guards" } });
                var op = AuthInfo.CreateFromStrings("op", MD5Helper.MD5Hash("pass"));
                var guard = AuthInfo.CreateFromStrings("guard", MD5Helper.MD5Hash("pass"));
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";

                // Registered (not 404), but the command needs the licence.
                var refused = Assert.Throws<WebException>(() => ServerExecutor.Send(new ChannelCommandRequest(url, new PtzCommand(Guid.NewGuid()), op)));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);

                var locator = run.Services.Resolve<IRequestProcessorLocator>();
                var client = new ClientConnection(null, 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);
                Func<ChannelCommandRequest, IServerRequestProcessor> processorOf = request =>
                    locator.ProcessRequest(request, new RequestParameters(client, null, null, null, null, request.AuthInfo, null));

                // A command listing no channel runs nowhere; it is marked with the client's id.
                var command = new PtzCommand(Guid.Empty);
                var allowed = new ChannelCommandRequest(url, command, op);
                Assert.Empty(processorOf(allowed).Process(allowed));
                Assert.Equal(string.Concat(client.ClientId, client.ManagementClientId).GetHashCode(), command.ClientId);

                // The guards' group may not move cameras; unknown credentials are refused as such.
                var ptzByGuard = new ChannelCommandRequest(url, new PtzCommand(Guid.Empty), guard);
                Assert.Throws<ServerRequestErrorException>(() => processorOf(ptzByGuard).Process(ptzByGuard));
                var wrong = new ChannelCommandRequest(url, new PtzCommand(Guid.Empty), AuthInfo.CreateFromStrings("op", "wrong"));
                Assert.Throws<IncorrectLoginOrPasswordException>(() => processorOf(wrong).Process(wrong));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        [Fact]
        public void AClientsEventBatchIsMarkedWithItsClientAndUserAndWrongCredentialsAreSkipped()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.AddUser(new User { Name = "op", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators" } });
                var op = AuthInfo.CreateFromStrings("op", MD5Helper.MD5Hash("pass"));
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";
                Func<Gardalor.RealTimeFrameProviding.GenerateEventCommand> systemEvent = () => new Gardalor.RealTimeFrameProviding.GenerateEventCommand(
                    Gardalor.RealTimeFrameProviding.CoreEvent.CreateSystemEvent(null, null, Gardalor.RealTimeFrameProviding.EventCategories.System));

                // Registered (not 404), but the batch needs the licence; the multicast keep-alive does not, and with
                // no multicast sender made it is answered with nothing.
                var refused = Assert.Throws<WebException>(() => ServerExecutor.Send(new MultipleCommandsRequest(url, new[] { systemEvent() }, op)));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
                Assert.Empty(ServerExecutor.Send(new KeepAliveMulticastRequest(url, Guid.NewGuid(), op, StreamTypes.Main, Guid.NewGuid())));

                // Through the server's locator: a system event's command runs on no channel; it is marked with the
                // client's name and user.
                var locator = run.Services.Resolve<IRequestProcessorLocator>();
                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50125), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty) { UserName = "op" };
                var command = systemEvent();
                var batch = new MultipleCommandsRequest(url, new[] { command }, op);
                Assert.Empty(locator.ProcessRequest(batch, new RequestParameters(client, null, null, null, null, op, null)).Process(batch));
                Assert.Equal(("127.0.0.1" + "op").GetHashCode(), command.ClientId);

                // A command under wrong credentials is skipped, not run.
                var skipped = systemEvent();
                var wrong = new MultipleCommandsRequest(url, new[] { skipped }, AuthInfo.CreateFromStrings("op", "wrong"));
                Assert.Empty(locator.ProcessRequest(wrong, new RequestParameters(client, null, null, null, null, wrong.AuthInfo, null)).Process(wrong));
                Assert.Equal(0, skipped.ClientId);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
