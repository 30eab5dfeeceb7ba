using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices.Commands;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // 065's client side of channel commands (ServerCommandSender, one a server, as ServerRoutingCommandProcessor makes
    // it) against the running server (as ServerStartTests runs it).
    [Collection("Environment.ExitCode")]
    public class ClientSide065Tests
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

        private static string Text(TraceListener listener, TextWriter writer, StringWriter log)
        {
            listener.Flush();
            lock (writer)
                return log.ToString();
        }

        // The client's device type lookups (DevTypeLookup, DevTypeCapabilityChecker) over the server's plug-in registry
        // (PluginFactory's ServerPluginHost, as IDeviceRegistry): a device type a plug-in registers is found with its
        // capability flags; the combined check wants both of its flags; an unknown type has none and no names.
        [Fact]
        public void DeviceTypeCapabilitiesAreReadFromTheTypeAPluginRegistered()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var id = Guid.NewGuid();
            registry.RegisterDevType(new Gardalor.IpDevices.Registration.DevType_RegInfo
            {
                DeviceTypeGuid = id,
                DevTypeBrandName = "Brand",
                DevTypeModelName = "Model",
                Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.CapabilityAppliesPartialSubscription
                    | Gardalor.IpDevices.Registration.DevType_Capabilities.CapabilitySupportsSupplementalSnapshots
                    | (Gardalor.IpDevices.Registration.DevType_Capabilities)64,
            });
            var assembly = typeof(GenerateEventCommand).Assembly;
            var lookup = Activator.CreateInstance(assembly.GetType("DevTypeLookup"), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { (IDeviceRegistry)registry }, null);
            var checkerType = assembly.GetType("DevTypeCapabilityChecker");
            var checker = Activator.CreateInstance(checkerType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { lookup }, null);
            Func<string, Guid, object> ask = (name, type) => checkerType.GetMethod(name).Invoke(checker, new object[] { type });

            Assert.Equal(true, ask("HasCapability128", id));
            Assert.Equal(true, ask("HasCapability2097152", id));
            Assert.Equal(false, ask("HasCapability1048576", id));
            // 64 without 16.
            Assert.Equal(false, ask("HasRequiredCapabilities", id));
            Assert.Equal("Brand", ask("GetDevTypeBrandName", id));
            Assert.Equal("Model", ask("GetDevTypeModelName", id));

            var unknown = Guid.NewGuid();
            Assert.Equal(false, ask("HasCapability128", unknown));
            Assert.Equal(string.Empty, ask("GetDevTypeModelName", unknown));
        }

        // Where a cross-camera search puts a found frame part's link in its result list: FramePartLinkLocator by time
        // within the link's group (the group's first index added), a link of a new group before the first group that
        // starts later; FrameLinkSorter (its by-distance override) by colour distance, a new group before the first
        // group whose first link is farther.
        [Fact]
        public void FoundLinkGoesIntoItsGroupInOrderAndANewGroupBeforeTheFirstLaterGroup()
        {
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            var start = new DateTime(2026, 1, 1, 12, 0, 0);
            Func<Guid, int, double, Gardalor.Archiving.FramePartLink> link = (group, seconds, distance) =>
                new Gardalor.Archiving.FramePartLink(Guid.NewGuid(), Guid.NewGuid(), start.AddSeconds(seconds), null,
                    new System.Windows.Rect(), null) { GroupId = group, ColorDistance = distance };
            var links = new System.Collections.Generic.List<Gardalor.Archiving.FramePartLink>
            {
                link(first, 0, 0.2), link(first, 10, 0.4), link(second, 20, 0.5), link(second, 30, 0.6),
            };

            var byTime = new FramePartLinkLocator();
            Assert.Equal(3, byTime.FindInsertionIndex(link(second, 25, 0.9), links));
            Assert.Equal(2, byTime.FindInsertionIndex(link(Guid.NewGuid(), 15, 0.9), links));
            Assert.Equal(4, byTime.FindInsertionIndex(link(Guid.NewGuid(), 40, 0.9), links));

            FramePartLinkLocator byDistance = new FrameLinkSorter();
            Assert.Equal(1, byDistance.FindInsertionIndex(link(first, 99, 0.3), links));
            Assert.Equal(2, byDistance.FindInsertionIndex(link(Guid.NewGuid(), 0, 0.45), links));
        }

        private static int[] Occurrences(string text, string what)
        {
            var found = new System.Collections.Generic.List<int>();
            for (var at = text.IndexOf(what, StringComparison.Ordinal); at >= 0; at = text.IndexOf(what, at + 1, StringComparison.Ordinal))
                found.Add(at);
            return found.ToArray();
        }
    }
}
