using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // A proxied channel's live side: a channel whose camera service is a ProxyCameraServiceProvider asks the servers
    // the channel is bound to for the stream a subscriber attached to, with the requester's credentials.
    public class ProxyLiveTests
    {
        private static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        [Fact]
        public void AttachedStreamIsAskedOfTheChannelsNextServerWhenItsServerDoesNotAnswer()
        {
            var config = new CommonConfig("system");
            var holder = new SecServer { Name = "holder", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = FreePort() } };
            var reserve = new SecServer { Name = "reserve", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = FreePort() } };
            config.AddServer(holder);
            config.AddServer(reserve);
            var channel = new SecChannel { Name = "proxied", IsProxyEnabled = true };
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
            config.ChannelsBindings[channel.Id] = new ChannelBindings { ServerId = holder.Id, ReservedServerId = reserve.Id };
            var configHolder = new CommonConfigHolder(config);
            var channels = new ChannelsConfigReader(configHolder);

            // Only the reserving server listens; it records the requests and answers them with no frames.
            var requests = new BlockingCollection<ProxyRequest>();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + reserve.ServerNetworkInfo.Port + "/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        requests.Add((ProxyRequest)BinarySerializer.Deserialize5(context.Request.InputStream));
                        Thread.Sleep(200);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // closed by the test
                }
            }) { IsBackground = true }.Start();

            var camera = new RealTimeCameraChannel(true, true)
            {
                CameraService = new ProxyCameraServiceProvider(channels.ServerForChannelResolver, new MultiServerConfigReader(configHolder),
                    channels.ExtractProxyConnectionParameters(channel.Id), channel.ExtractSubStreamParameters(), AuthInfo.CreateFromStrings("operator", "pw")),
                ChannelId = channel.Id,
            };
            try
            {
                camera.AttachFrameQueue(Gardalor.IpDevices.ChannelStreamTypes.SubStreamB, Guid.NewGuid(), new DependentFrameQueue(3, 5000, false));

                ProxyRequest request;
                Assert.True(requests.TryTake(out request, 15000));
                Assert.Equal(channel.Id, request.ChannelId);
                Assert.True(request.IsVideo);
                Assert.Equal(StreamTypes.Extra, request.StreamType);
                Assert.Equal("operator", request.AuthInfo.UserName);
                Assert.StartsWith("http://127.0.0.1:" + reserve.ServerNetworkInfo.Port, request.ServerUrl);
            }
            finally
            {
                camera.Dispose();
                listener.Close();
            }
        }
    }
}
