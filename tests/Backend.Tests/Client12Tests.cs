using System;
using System.Collections.Concurrent;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.NewArchive;
using Xunit;

namespace Backend.Tests
{
    [Collection("Environment.ExitCode")]
    public class Client12Tests
    {
        private sealed class Taker : Gardalor.Archiving.FrameCallback
        {
            public readonly BlockingCollection<ArchiveFramesMessage> Messages = new BlockingCollection<ArchiveFramesMessage>();
            public readonly ManualResetEventSlim Completed = new ManualResetEventSlim();

            public void SendMessage(ArchiveFramesMessage message)
            {
                Messages.Add(message.GetCopy());
            }

            public void SetCompleted(bool completed)
            {
                if (completed)
                    Completed.Set();
            }

            public bool CanAcceptFrames()
            {
                return true;
            }
        }

        // The client's archive frames receiver (RemoteArchiveService, the client's ArchiveFramesReceiverFabric) against the
        // running server: the channel's archive sources are its server's archives (ArchiveSourceProvider), their
        // fragments are asked of the server, which gives none without a licence, so no archive is chosen and the
        // receiver ends the session with an end notice and completes; the fragments provider finds none.
        [Fact]
        public void RemoteArchiveReceiverEndsTheSessionWhenTheServerGivesNoArchive()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var port = run.Services.Resolve<ISingleServerConfigReader>().GetServerPort();
                var config = new CommonConfig();
                var main = new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = port } };
                config.AddServer(main);
                var channel = new SecChannel { Id = Guid.NewGuid(), Name = "gate" };
                config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
                config.ChannelsBindings[channel.Id] = new ChannelBindings { ServerId = main.Id };
                var fabric = new RemoteArchiveService(new ArchiveSourceProvider(null, new ChannelsConfigReader(new CommonConfigHolder(config)), null));
                var user = new User { Name = "root" };
                user.ApplyPassword(MD5Helper.MD5Hash("secret"));
                var session = Guid.NewGuid();
                var p = new ArchiveFramesReceiverParams(Guid.Empty, channel.Id, new FrameLink(channel.Id, DateTime.UtcNow.AddMinutes(-10)), null,
                    session, true, 1.0, false, false, false, false, SearchTypes.Nearest, false);
                var taker = new Taker();

                var receiver = fabric.GetFramesReceiver(p, taker, 10, user);
                receiver.Run();

                Assert.True(taker.Completed.Wait(30000));
                ArchiveFramesMessage end;
                Assert.True(taker.Messages.TryTake(out end));
                Assert.Equal(session, end.sessionId);
                Assert.Null(end.frame);
                Assert.False(taker.Messages.TryTake(out end));

                // The channel's recorded fragments (FragmentLoader, the fabric's fragments provider): asked of each
                // source on the running server, which gives none without a licence.
                var fragments = fabric.CreateFragmentsReceiver(user.GetAuthInfo()).GetOriginalFragments(channel.Id,
                    DateTime.UtcNow.AddHours(-1), DateTime.UtcNow, 100, user.GetAuthInfo());
                Assert.Empty(fragments);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // Without a user given and with no user signed in on the client, no receiver is made.
        [Fact]
        public void RemoteArchiveServiceRefusesAReceiverWithoutASignedInUser()
        {
            var fabric = new RemoteArchiveService(new ArchiveSourceProvider(null, null, null));
            var p = new ArchiveFramesReceiverParams(Guid.Empty, Guid.NewGuid(), new FrameLink(Guid.NewGuid(), DateTime.UtcNow), null,
                Guid.NewGuid(), true, 1.0, false, false, false, false, SearchTypes.Nearest, false);
            NetworkProtocolProvider.CurrentUser = null;
            Assert.ThrowsAny<Exception>(() => fabric.GetFramesReceiver(p, new Taker(), 10));
        }
    }
}
