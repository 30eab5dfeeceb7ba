using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using Gardalor.SelfDiagnostics.Issues;
using Xunit;

namespace Backend.Tests
{
    public class Client10Tests
    {
        private sealed class ConfigReader : ISingleServerConfigReader
        {
            public CommonConfig Config;
            public Guid ServerId;
            public SingleServerConfig TryGetSingleServerConfig() { return new SingleServerConfig(Config); }
            public Guid TryGetServerId() { return ServerId; }
        }

        private static byte[] Jpeg(int width, int height)
        {
            using (var frame = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                frame.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        // The bot's face photo: one archive frame at the best shot from this server's own "mobile" request (its port
        // from the server's entry in the configuration), the reply's text header cut off; a first frame of the
        // 240x180 preview size on a channel is asked for once more, later ones on that channel are not.
        [Fact]
        public void FrameSnapshotServiceAsksThisServerForTheFrameAndRetriesAPreviewOnce()
        {
            var replies = new Queue<byte[]>(new[] { Jpeg(240, 180), Jpeg(320, 240), Jpeg(240, 180) });
            var requests = new List<string>();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var serving = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var reader = new StreamReader(stream, Encoding.ASCII);
                            var head = new StringBuilder();
                            string line;
                            while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                                head.AppendLine(line);
                            lock (requests) requests.Add(head.ToString());
                            byte[] jpeg;
                            lock (replies) jpeg = replies.Dequeue();
                            var body = new MemoryStream();
                            var header = Encoding.ASCII.GetBytes("Content-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n");
                            body.Write(header, 0, header.Length);
                            body.Write(jpeg, 0, jpeg.Length);
                            var response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                            stream.Write(response, 0, response.Length);
                            body.WriteTo(stream);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true };
            serving.Start();
            try
            {
                var server = new SecServer { Id = Guid.NewGuid() };
                server.ServerNetworkInfo.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                var config = new CommonConfig();
                config.AddServer(server);
                var service = new FrameSnapshotService(new DaemonService(new ConfigReader { Config = config, ServerId = server.Id }));
                var channelId = Guid.NewGuid();
                var bestShot = new DateTime(2021, 3, 5, 14, 7, 9, 123);

                var auth = AuthInfo.CreateFromStrings("root", "pass");
                var first = service.GetPhotoAsync(auth, channelId, bestShot);
                Assert.True(first.Wait(TimeSpan.FromSeconds(20)));
                using (var frame = new Bitmap(new MemoryStream(first.Result)))
                    Assert.Equal(320, frame.Width);
                var second = service.GetPhotoAsync(auth, channelId, bestShot);
                Assert.True(second.Wait(TimeSpan.FromSeconds(20)));
                using (var frame = new Bitmap(new MemoryStream(second.Result)))
                    Assert.Equal(240, frame.Width);
                lock (requests)
                {
                    Assert.Equal(3, requests.Count);
                    Assert.Contains("GET /mobile?oneframeonly=true&channelid=" + channelId, requests[0]);
                    Assert.Contains("mode=archive&starttime=05.03.2021%2014:07:09.123", requests[0]);
                    Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("root:pass")), requests[0]);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        private sealed class Connector : IMessengerBotConnector
        {
            public readonly List<SystemMonitoringEvent> Events = new List<SystemMonitoringEvent>();
            public bool IsConnected { get; set; }
            public event Action IsConnectedChanged;
            public Task ConnectAsync() { return Task.FromResult(0); }
            public Task DisconnectAsync() { return Task.FromResult(0); }
            public Task SendFrameAsync(FrameWithSystemToken frame) { return Task.FromResult(0); }
            public Task SendServerInfoAsync(ServerInfoResponse serverSystemDesc) { return Task.FromResult(0); }
            public Task<bool> TrySendConfigAsync(CommonConfig config) { return Task.FromResult(true); }
            public Task SendNotificationAsync(Notification notification) { return Task.FromResult(0); }
            public Task SendMonitoringEventAsync(SystemMonitoringEvent systemMonitoringEvent) { Events.Add(systemMonitoringEvent); return Task.FromResult(0); }
            public Task RemoveChannelAsync(Guid channelId) { return Task.FromResult(0); }
        }

        // The bot's outage events: opened, the monitor posts a connection lost issue of the self-diagnostics as an
        // outage of its source with the system's token (read at Open); other issues, a disconnected bot or a closed
        // monitor post nothing.
        [Fact]
        public void MessengerChannelsMonitorPostsConnectionLostIssuesAsOutages()
        {
            var config = new CommonConfig();
            config.BotServiceSettings.SystemToken = Guid.NewGuid();
            var connector = new Connector { IsConnected = true };
            var diagnostics = new SelfDiagnostics(new SelfDiagnostics2());
            var monitor = new MessengerChannelsMonitor(connector, diagnostics, new ConfigReader { Config = config });
            var source = Guid.NewGuid();

            diagnostics.AddIssue(new Issue(IssueCode.ConnectionLost, source, "camera 1"));
            monitor.Open();
            diagnostics.AddIssue(new Issue(IssueCode.UnableToAuthenticate, source, "camera 1"));
            diagnostics.AddIssue(new Issue(IssueCode.ConnectionLost, source, "camera 1"));
            connector.IsConnected = false;
            diagnostics.AddIssue(new Issue(IssueCode.ConnectionLost, source, "camera 1"));
            connector.IsConnected = true;
            monitor.Close();
            diagnostics.AddIssue(new Issue(IssueCode.ConnectionLost, source, "camera 1"));

            var posted = Assert.Single(connector.Events);
            Assert.Equal(source, posted.EventSourceId);
            Assert.Equal("camera 1", posted.EventSourceName);
            Assert.Equal(SystemMonitoringEventTypes.Outage, posted.EventType);
            Assert.Equal(config.BotServiceSettings.SystemToken, posted.SystemToken);
        }
    }
}
