using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.MobilePush;
using Xunit;

namespace Backend.Tests
{
    // The server's mobile push service as ChannelModule registers it (MobilePush over MessageSender, the device registry
    // and the server's answers). The device list's file beside the program is shared with ServerUpdatePushTests, so
    // both run in one collection.
    [Collection("Test collection for Backend.Tests.ServerUpdatePushTests")]
    public class MobilePushTests
    {
        private sealed class ThisServer : ISingleServerConfigReader
        {
            public Guid Id;
            public SingleServerConfig TryGetSingleServerConfig() { return null; }
            public Guid TryGetServerId() { return Id; }
        }

        // A stored message goes to the subscribed device of its user, then on to the other servers; without a licence
        // the device gets nothing (the message is passed on with no initiator set), the other server still gets it.
        [Fact]
        public void AStoredMessageIsPassedOnButReachesNoDeviceWithoutALicence()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MobilePush\\PushConfig.xml");
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var otherServer = new HttpListener();
            otherServer.Prefixes.Add("http://127.0.0.1:" + port + "/");
            otherServer.Start();
            try
            {
                var here = new SecServer { Id = Guid.NewGuid(), Name = "here" };
                var there = new SecServer { Id = Guid.NewGuid(), Name = "there" };
                there.ServerNetworkInfo.Ip = "127.0.0.1";
                there.ServerNetworkInfo.Port = port;
                var config = new CommonConfig { SuperPass = "hash" };
                config.AddServer(here);
                config.AddServer(there);
                var anna = new User { Name = "anna" };
                config.AddUser(anna);

                var registry = new ServiceRegistry2();
                new ChannelModule().RegisterServices(registry, new ExecutionContext(new CommandLineOptions(new[] { "Server.exe" }, true)));
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(config));
                registry.RegisterInstance<ISingleServerConfigReader>(new ThisServer { Id = here.Id });
                registry.Register<ILicenseAware, LicensedReservingService>();
                var push = registry.Resolve<IMobilePushService>();

                Assert.True(push.SubscribeDevice(new MobilePushAndroidDeviceInfo { Token = "T1", UserName = "anna" }));
                Assert.True(push.IsDeviceSubscribed(new MobilePushAndroidDeviceInfo { Token = "t1" }));
                push.SendMessage(new MobilePushRunnableMessage
                {
                    SendType = MobilePushSendType.InStorage,
                    MessageToSend = "motion",
                    UsersToSend = new List<User> { anna }
                });

                var received = otherServer.GetContextAsync();
                Assert.True(received.Wait(20000));
                var request = BinarySerializer.Deserialize<MobilePushRequest>(received.Result.Request.InputStream);
                received.Result.Response.Close();
                Assert.Equal(there.Id, request.ServerId);
                Assert.Equal("here", request.AuthInfo.UserName);
                var message = Assert.Single(request.MessagesToSend);
                Assert.Equal("motion", message.MessageToSend);
                Assert.Null(message.InitiatorName);

                Assert.True(push.UnsubscribeDevice(new MobilePushAndroidDeviceInfo { Token = "T1" }));
                Assert.False(push.IsDeviceSubscribed(new MobilePushAndroidDeviceInfo { Token = "T1" }));
                push.StopSendingNotifications();
            }
            finally
            {
                otherServer.Close();
                File.Delete(file);
            }
        }
    }
}
