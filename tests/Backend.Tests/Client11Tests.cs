using System;
using System.Collections.Concurrent;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("Environment.ExitCode")]
    public class Client11Tests
    {
        // The client's channel event receiver against the running server: the info channels are opened to the
        // server's configuration (a channel bound to it), and the receiver reports the channel's info channel as
        // connected once the server answers it.
        [Fact]
        public void InfoChannelReceiverReportsTheServersInfoChannelConnected()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            InfoChannelReceiver receiver = null;
            try
            {
                ServerRuns.WaitForStart(run);
                var reader = run.Services.Resolve<ISingleServerConfigReader>();
                var config = reader.TryGetSingleServerConfig().Config.GetDeepCopy();
                var channelId = Guid.NewGuid();
                config.BindChannelToServer(channelId, reader.TryGetServerId());
                InfoChannel.Initialize("127.0.0.1", reader.GetPortSettings().GetHttpPort(), config);
                InfoChannel.EstablishInfoChannels(new AuthInfo { UserName = config.SuperUser, Password = config.SuperPass }, false);

                var events = new BlockingCollection<CoreEvent>();
                receiver = new InfoChannelReceiver(channelId);
                receiver.ChannelEventCame += (sender, e) => events.Add(e.ChEvent);
                receiver.StartReceiving();

                CoreEvent ev;
                bool connected = false;
                while (!connected && events.TryTake(out ev, 15000))
                {
                    Assert.Equal(channelId, ev.ChannelId);
                    var established = ev.RawEvent as EstablishedInfoChannelConnectionEvent;
                    connected = established != null && !established.IsJustStarted;
                }
                Assert.True(connected);
            }
            finally
            {
                if (receiver != null)
                    receiver.StopReceiving();
                InfoChannel.StopAllInfoChannels();
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
