using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ServerUpdate;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.MobilePush;
using Gardalor.ServerUpdate;
using Gardalor.ServerUpdate.Requests;
using Xunit;

namespace Backend.Tests
{
    // The server's mobile push service as ChannelModule registers it (MobilePush over MessageSender, the device
    // registry and the server's answers), and 081's mobile push requests answered by the running server (started as the
    // other client-server tests start it) over HTTP. The device list's file beside the program is shared with
    // ServerUpdateTests, so both run in one collection.
    [Collection("Test collection for Backend.Tests.ServerUpdateTests")]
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

        // ChannelModule registers MobilePushRequestProcessor: the push messages another server forwards (MessageSender
        // sends its stored messages on to the other servers so) are marked Any and handed to the running server's mobile
        // push service; over HTTP the request needs the licence (403 without a key).
        [Fact]
        public void TheRunningServerTakesThePushMessagesAnotherServerForwards()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                var op = new User { Name = "op", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators" } };
                config.AddUser(op);
                var auth = AuthInfo.CreateFromStrings("op", MD5Helper.MD5Hash("pass"));
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";
                var message = new MobilePushRunnableMessage { UsersToSend = new List<User> { op }, MessageToSend = "alarm", DateTime = DateTime.Now, SendType = MobilePushSendType.InStorage };
                var request = new MobilePushRequest(url, Guid.NewGuid(), auth, new[] { message });

                var locator = run.Services.Resolve<IRequestProcessorLocator>();
                var processor = locator.ProcessRequest(request, new RequestParameters(null, null, null, null, null, auth, null));
                Assert.IsType<Gardalor.ClientServer.MobilePushRequestProcessor>(processor);
                Assert.Empty(processor.Process(request));
                Assert.Equal(MobilePushSendType.Any, message.SendType);

                var refused = Assert.Throws<WebException>(() => ServerExecutor.Send(new MobilePushRequest(url, Guid.NewGuid(), auth, new[] { new MobilePushRunnableMessage { UsersToSend = new List<User> { op } } })));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // ConnectionModule registers the raw request "mobilepush" (081's MobilePushRequestProcessor.cs): a configured
        // user's device subscribes to the server's push notifications (kept by the registered device registry under the
        // user's name, the debug Apple app's os "iosdebug" as AppleDebug), asks whether it is subscribed and
        // unsubscribes; an os the server does not push to is refused (403), a missing parameter is a bad request.
        [Fact]
        public void AUsersMobileDeviceSubscribesToTheRunningServersPushNotifications()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.AddUser(new User { Name = "op", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators" } });
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/mobilepush?token=";
                var token = "r5-" + Guid.NewGuid().ToString("N");
                Func<string, string, Tuple<HttpStatusCode, string>> ask = (mode, os) =>
                {
                    var request = (HttpWebRequest)WebRequest.Create(url + token + "&id=dev1&devicename=phone&os=" + os + (mode == null ? "" : "&mode=" + mode));
                    request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("op:" + MD5Helper.MD5Hash("pass")));
                    try
                    {
                        using (var response = (HttpWebResponse)request.GetResponse())
                        using (var reader = new StreamReader(response.GetResponseStream()))
                            return Tuple.Create(response.StatusCode, reader.ReadToEnd());
                    }
                    catch (WebException e) when (e.Response != null)
                    {
                        return Tuple.Create(((HttpWebResponse)e.Response).StatusCode, "");
                    }
                };
                var registry = run.Services.Resolve<IMobilePushDeviceRegistry>();

                Assert.Equal(Tuple.Create(HttpStatusCode.OK, "True"), ask("SubscribeDevice", "iosdebug"));
                var device = Assert.Single(registry.MobilePushDevices, d => d.Token == token);
                Assert.Equal(MobilePushOs.AppleDebug, device.MobileOs);
                Assert.Equal("op", device.UserName);
                Assert.Equal("phone", device.DeviceName);
                Assert.Equal(Tuple.Create(HttpStatusCode.OK, "True"), ask("IsDeviceSubscribed", "iosdebug"));
                Assert.Equal(Tuple.Create(HttpStatusCode.OK, "True"), ask("UnsubscribeDevice", "iosdebug"));
                Assert.Equal(Tuple.Create(HttpStatusCode.OK, "False"), ask("IsDeviceSubscribed", "iosdebug"));

                Assert.Equal(HttpStatusCode.Forbidden, ask("SubscribeDevice", "symbian").Item1);
                Assert.Equal(HttpStatusCode.BadRequest, ask(null, "android").Item1);
                Assert.DoesNotContain(registry.MobilePushDevices, d => d.Token == token);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // The mobile push devices' registry the inactive-device sweeper (IDisposableService) checks: MobileDeviceStorage
        // over its XML file beside the program.
        [Fact]
        public void ARegisteredDeviceIsKeptAcrossRestartsWithItsSystem()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MobilePush\\PushConfig.xml");
            try
            {
                IMobilePushDeviceRegistry registry = new MobileDeviceStorage();
                Assert.True(registry.AddDevice(new MobilePushAppleDeviceInfo { Token = "ABC" }));

                IMobilePushDeviceRegistry restarted = new MobileDeviceStorage();
                var device = Assert.Single(restarted.MobilePushDevices);
                Assert.Equal(MobilePushOs.Apple, device.MobileOs);
                Assert.True(restarted.IsDeviceRegistered(new MobilePushAndroidDeviceInfo { Token = "abc" }));
                Assert.True(restarted.RemoveDevice(device));
                Assert.Empty(new MobileDeviceStorage().Devices);
            }
            finally
            {
                File.Delete(file);
            }
        }

        // A device list file that cannot be read when the registry starts is not overwritten by the next registration:
        // once it reads again, its devices are kept beside the new one.
        [Fact]
        public void ADeviceListUnreadableAtStartIsNotErasedByTheNextRegistration()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MobilePush\\PushConfig.xml");
            try
            {
                Assert.True(new MobileDeviceStorage().AddDevice(new MobilePushAppleDeviceInfo { Token = "first" }));
                var stored = File.ReadAllBytes(file);
                File.WriteAllText(file, "<not xml");

                var started = new MobileDeviceStorage();
                File.WriteAllBytes(file, stored);
                Assert.True(started.AddDevice(new MobilePushAppleDeviceInfo { Token = "second" }));

                Assert.Equal(new[] { "first", "second" }, new MobileDeviceStorage().Devices.Select(d => d.Token).OrderBy(t => t).ToArray());
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
