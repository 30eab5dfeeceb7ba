using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using GardalorServer;
using Tracking.Common.Events;
using Xunit;

namespace Backend.Tests
{
    // Issue 27, part evt17: a web-socket client's subscription to a channel's events. The running server's
    // ConnectionModule registers SubscribeEventsCommandProcessor/UnsubscribeEventsCommandProcessor over
    // EventSenderCommandProcessorService (Mono's listener takes no web sockets, so the commands go through the command
    // processors' registry as the connection hands them): a signed-in user subscribes to a live channel in the plug-ins'
    // DTO format, an event raised on the channel reaches the connection as its DTO, unsubscribing stops it, and an
    // unknown subscriber is answered with an error.
    [Collection("Environment.ExitCode")]
    public class Evt17Tests
    {
        sealed class Camera : ICameraServiceProvider
        {
            public event NewRawFrameEventHandler NewRawFrame { add { } remove { } }
            public void StartStream(ChannelStreamTypes t) { }
            public void StopStream(ChannelStreamTypes t) { }
            public void Release() { }
            public void SendSound(Gardalor.Frames.Sound.RawSoundFrame frame) { }
            public Gardalor.IpDevices.PTZ.IPtzController GetPtzController() { return null; }
            public Gardalor.IpDevices.IO.IDigitalOutputsController GetDigitalOutputsController() { return null; }
        }

        sealed class Connection : ConnectionController
        {
            private readonly List<CommandResponse> _sent = new List<CommandResponse>();
            public Guid GetClientId() { return Guid.NewGuid(); }
            public AuthInfo GetAuthInfo() { return AuthInfo.CreateFromStrings("op", MD5Helper.MD5Hash("pass")); }
            public Task SendResponseAsync(CommandResponse response) { lock (_sent) _sent.Add(response); return Task.CompletedTask; }
            public Task CloseConnectionAsync(WebSocketCloseStatus closeStatus, string statusDescription) { return Task.CompletedTask; }

            public List<CommandResponse> Sent(Guid requestId)
            {
                lock (_sent)
                    return _sent.Where(r => r.RequestId == requestId).ToList();
            }

            public CommandResponse WaitFor(Func<CommandResponse, bool> match)
            {
                var deadline = DateTime.UtcNow.AddSeconds(30);
                while (DateTime.UtcNow < deadline)
                {
                    lock (_sent)
                    {
                        var found = _sent.FirstOrDefault(match);
                        if (found != null)
                            return found;
                    }
                    Thread.Sleep(50);
                }
                return null;
            }
        }

        static string Text(CommandResponse response) => response.Payload == null ? "" : Encoding.UTF8.GetString(response.Payload);

        static string Subscribe(Guid requestId, Guid cameraId) =>
            "{\"requestId\":\"" + requestId + "\",\"commandType\":4,\"parameters\":{\"cameraId\":\"" + cameraId + "\",\"eventFormat\":1}}";

        static string Unsubscribe(Guid requestId) => "{\"requestId\":\"" + requestId + "\",\"commandType\":5}";

        [Fact]
        public void ASubscribedChannelsEventReachesTheConnectionUntilItUnsubscribes()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            RealTimeChannelManager channels = null;
            SecChannel channel = null;
            ICommandProcessor processors = null;
            try
            {
                ServerRuns.WaitForStart(run);
                var devType = new DevType_RegInfo { DeviceTypeGuid = Guid.NewGuid() };
                devType.GetCameraService = (conParams, subParams) => new Camera();
                PluginFactory.GetDeviceRegistry().RegisterDevType(devType); // 089's plug-in registers its counters' DTO
                channel = new SecChannel { Name = "cam", DevTypeId = devType.DeviceTypeGuid, Ip = "127.0.0.1:1", MainStreamSettings = new SubStreamParameters(StreamTypes.Main) };
                var common = run.Services.Resolve<ICommonConfigController>().GetCommonConfig();
                common.ChannelsConfig.AddChannel(common.ChannelsConfig.RootSecObject, channel);
                common.AddUser(new User { Name = "op", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators" } });
                channels = (RealTimeChannelManager)run.Services.Resolve<IRtChannelsController>();
                channels.AddChannelInServer(channel.Id, ChannelInServerType.Default);
                channels.StartRtChannel(channel.Id);
                var receiver = Assert.IsType<ServerEventReceiver>(channels.GetRealTimeCameraChannel(channel.Id).EventReceiver);

                var connection = new Connection();
                processors = run.Services.Resolve<ICommandProcessor>();
                var subscriber = Guid.NewGuid();
                processors.ProcessCommand(CommandType.SubscribeEvents, connection).ProcessCommandAsync(Subscribe(subscriber, channel.Id)).Wait();
                var subscribed = Assert.Single(connection.Sent(subscriber));
                Assert.Equal(MessageCode.Ok, subscribed.MessageCode);

                receiver.GenerateEvent(CoreEvent.CreateChannelEvent(channel.Id, new CountersUpdatedEvent(7, 3), null, EventCategories.None));
                var evt = connection.WaitFor(r => r.RequestId == subscriber && r.MessageCode == MessageCode.Success);
                Assert.NotNull(evt);
                Assert.Equal(CommandType.SubscribeEvents, evt.CommandType);
                Assert.Contains("CountersUpdatedEvent", Text(evt));

                processors.ProcessCommand(CommandType.UnsubscribeEvents, connection).ProcessCommandAsync(Unsubscribe(subscriber)).Wait();
                Assert.Equal(MessageCode.Ok, connection.Sent(subscriber).Last().MessageCode);

                // A second subscriber's event shows the channel's events still flow; the first one gets none of it.
                var second = Guid.NewGuid();
                processors.ProcessCommand(CommandType.SubscribeEvents, connection).ProcessCommandAsync(Subscribe(second, channel.Id)).Wait();
                receiver.GenerateEvent(CoreEvent.CreateChannelEvent(channel.Id, new CountersUpdatedEvent(8, 4), null, EventCategories.None));
                Assert.NotNull(connection.WaitFor(r => r.RequestId == second && r.MessageCode == MessageCode.Success));
                Assert.Equal(1, connection.Sent(subscriber).Count(r => r.MessageCode == MessageCode.Success));

                // Unsubscribing a subscriber that is not there is answered with an error.
                var unknown = Guid.NewGuid();
                processors.ProcessCommand(CommandType.UnsubscribeEvents, connection).ProcessCommandAsync(Unsubscribe(unknown)).Wait();
                var error = Assert.Single(connection.Sent(unknown));
                Assert.Equal(MessageCode.Error, error.MessageCode);
                Assert.Contains("Events subscriber not found.", Text(error));
            }
            finally
            {
                if (processors != null)
                    processors.ShutdownAsync().Wait();
                if (channels != null && channel != null)
                    channels.RemoveRtChannel(channel.Id);
                if (channel != null)
                    run.Services.Resolve<ICommonConfigController>().GetCommonConfig().ChannelsConfig.RemoveSecChannel(channel.Id);
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
