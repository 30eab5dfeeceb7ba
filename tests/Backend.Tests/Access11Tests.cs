using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gate.VideoBridge.Common;
using Gate.VideoBridge.Services;
using Xunit;

namespace Backend.Tests
{
    // Issue 45: 051's gate video bridge restarts its session when the server's configuration changes: its SyncThread
    // subscribes to the configuration change system event on the client's system events channel (065's
    // ServerSystemEventsChannel over the info channels), and the event reaching it raises the config controller's
    // critical change (which SyncThread's OnServerConfigChanged follows).
    public class Access11Tests
    {
        // SyncThread holds the bridge's WPF window service: once an earlier test's WPF load failed, Mono rejects the type
        // in that domain, so the bridge runs in a domain of its own.
        [Fact]
        public void BridgeSyncThreadPassesTheServersConfigChangeToItsConfigController()
        {
            var domain = AppDomain.CreateDomain("bridge", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(RunBridge);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void RunBridge()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // The server: the info channel's answer is one configuration change system event.
            var server = new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        var body = new MemoryStream();
                        context.Request.InputStream.CopyTo(body);
                        if (BinarySerializer.DeserializeSafe(body.ToArray()) is InfoChannelRequest)
                        {
                            BinarySerializer.Serialize(context.Response.OutputStream, CoreEvent.CreateSystemEvent(
                                new CmnConfigChangedEvent(new CommonConfig()), InitiatorProvider.GetInitiator(SystemInitiatorTypes.System), EventCategories.None));
                        }
                        context.Response.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
                catch (IOException) { }
            }) { IsBackground = true };
            server.Start();

            var config = new CommonConfig();
            var secServer = new SecServer { Name = "bridge", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = port } };
            config.AddServer(secServer);
            InfoChannel.EstablishInfoChannelForServer(secServer.Id, config, null, false);
            InfoChannel infoChannel = InfoChannel.GetAllInfoChannels().Last();

            var controller = (ICommonConfigController)Activator.CreateInstance(
                typeof(RtChannelsProvider).Assembly.GetType("Gate.VideoBridge.Services.GateCommonConfigController", true), true);
            var changed = new ManualResetEventSlim();
            controller.ConfigOnServerChangedCritical += () => changed.Set();
            try
            {
                new SyncThread(controller, new RtChannelsProvider(), null, null);
                infoChannel.StartReading();

                Assert.True(changed.Wait(10000));
            }
            finally
            {
                infoChannel.StopReading(true);
                listener.Close();
            }
        }
    }
}
