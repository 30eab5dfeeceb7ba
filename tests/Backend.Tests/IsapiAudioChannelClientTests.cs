using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor.IpDevices;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using Xunit;

namespace Backend.Tests
{
    // The two-way audio client of the ISAPI cameras (IsapiAudioChannelClient, 006_MideDor/src's
    // TwoWayAudioDataSender.cs) against a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class IsapiAudioChannelClientTests
    {
        // A stand-in camera: answers each request with the reply its path maps to (404 for others), one request a
        // connection, and notes "METHOD path".
        private static TcpListener Camera(List<string> requests, Dictionary<string, string> replies)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var c = listener.AcceptTcpClient())
                        using (var s = c.GetStream())
                        {
                            c.ReceiveTimeout = 5000;
                            var head = new StringBuilder();
                            while (!head.ToString().Contains("\r\n\r\n"))
                            {
                                int b = s.ReadByte();
                                if (b < 0) break;
                                head.Append((char)b);
                            }
                            string[] parts = head.ToString().Split(' ');
                            var length = System.Text.RegularExpressions.Regex.Match(head.ToString(), "Content-Length: (\\d+)");
                            for (int n = length.Success ? int.Parse(length.Groups[1].Value) : 0; n > 0; n--) s.ReadByte();
                            lock (requests) requests.Add(parts[0] + " " + parts[1]);
                            string body;
                            string status = replies.TryGetValue(parts[1], out body) ? "200 OK" : "404 Not Found";
                            body = body ?? "";
                            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 " + status + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                            s.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        // IsapiAudioChannelClient (TwoWayAudioDataSender.cs, the two-way audio of the ISAPI cameras): the codec comes
        // from the channel list, the channel id from its first <id>, and "open" is sent only while the channel is off.
        [Fact]
        public void IsapiAudioChannelClientPicksCodecAndOpensOnlyADisabledChannel()
        {
            const string list = "/ISAPI/System/TwoWayAudio/channels";
            var requests = new List<string>();
            var replies = new Dictionary<string, string>
            {
                { list, "<TwoWayAudioChannelList xmlns=\"http://www.hikvision.com/ver20/XMLSchema\"><TwoWayAudioChannel><id>2</id>" +
                        "<enabled>false</enabled><audioCompressionType>G.711ulaw</audioCompressionType></TwoWayAudioChannel></TwoWayAudioChannelList>" },
                { list + "/2", "<TwoWayAudioChannel><id>2</id><enabled>false</enabled></TwoWayAudioChannel>" },
                { list + "/2/open", "" },
            };
            var camera = Camera(requests, replies);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "admin", "admin", false, false, true, false,
                    new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var client = new IsapiAudioChannelClient(conParams);

                Assert.IsType<G711UOutputSoundCodec>(client.GetOutputSoundCodec());
                Assert.Equal("2", client.ChannelId);
                client.SetAudioTransmissionEnabled(false);
                client.SetAudioTransmissionEnabled(true);

                lock (requests)
                    Assert.Equal(new[] { "GET " + list, "GET " + list, "GET " + list + "/2", "GET " + list + "/2", "PUT " + list + "/2/open" }, requests);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
