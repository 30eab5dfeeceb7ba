using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Basic.Device.Analysts.InformationStrings;
using Basic.Device.Analysts.TrackingMetadata;
using Gardalor;
using Gardalor.CameraAnalytics.Settings;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.ConceptSmokeScreen.IO;
using Xunit;

namespace Backend.Tests
{
    // The Concept Smoke Screen IP Card plug-in (MacroscopPlugin45) loaded by the server's plug-in host: a channel of
    // its type switching the card's outputs, and the card's outputs driver (IpCardDigitalOutputs) made on its own,
    // against a stand-in card on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class IpCardPluginTests
    {
        private const string IpCardType = "548E200C-CC79-4A73-8C20-9B526D8B0E29";

        internal static string ReadRequest(Stream stream)
        {
            var bytes = new List<byte>();
            while (bytes.Count < 4 || !bytes.Skip(bytes.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                bytes.Add((byte)b);
            }
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        // The IP card's web server on loopback: the login form gives the session cookie, every other post is answered
        // with an empty page; one request a connection, each request kept with its body.
        private static TcpListener IpCard(List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            string request = ReadRequest(stream);
                            if (request == null)
                                continue;
                            var length = Regex.Match(request, @"Content-Length: (\d+)", RegexOptions.IgnoreCase);
                            var content = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                            for (int read = 0, n; read < content.Length && (n = stream.Read(content, read, content.Length - read)) > 0; read += n) { }
                            request += Encoding.ASCII.GetString(content);
                            lock (requests) requests.Add(request);
                            var cookie = request.StartsWith("POST /cgi-bin/checkLogin.cgi ") ? "Set-Cookie: sessionId=4711; path=/\r\n" : "";
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\n" + cookie + "Content-Length: 0\r\nConnection: close\r\n\r\n");
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void ServersPluginHostRegistersTheIpCardType()
        {
            var info = PluginFactory.GetDeviceRegistry().DevTypes[new Guid(IpCardType)];
            Assert.Equal("Concept Smoke Screen IP Card", info.DevTypeBrandName + " " + info.DevTypeModelName);
        }

        // A channel of the IP card's type: its outputs controller starts the card's primary stream, takes the card's
        // outputs from it, logs in to the card and posts the output's state with the session cookie.
        [Fact]
        public void IpCardChannelSwitchesTheCardsOutputThroughItsStream()
        {
            var requests = new List<string>();
            var card = IpCard(requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "card", DevTypeId = new Guid(IpCardType),
                Ip = "127.0.0.1:" + ((IPEndPoint)card.LocalEndpoint).Port, Login = "admin", Password = "secret", IsIOProcessingOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main)
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            CameraStreamBase stream = null;
            try
            {
                var outputs = ((CameraStreamProvider)cameraService).GetDigitalOutputsController();
                outputs.Reinitialization();
                stream = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                Assert.IsType<IpCardAlarmSubStream>(stream);

                outputs.SetOutput(1, 0);

                lock (requests)
                {
                    Assert.StartsWith("POST /cgi-bin/checkLogin.cgi HTTP/1.1", requests[0]);
                    var post = Assert.Single(requests, r => r.StartsWith("POST /cgi-bin/liveview/changeLiveDO.cgi HTTP/1.1"));
                    Assert.Contains("\r\nCookie: loginUser=admin; sessionId=4711\r\n", post);
                    Assert.EndsWith("\r\n\r\ntype=1", post);
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, stream);
                card.Stop();
            }
        }

        [Fact]
        public void IpCardDigitalOutputsLogsInAndSwitchesTheOutputWithTheSessionCookie()
        {
            var requests = new List<string>();
            var card = IpCard(requests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)card.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(),
                    null, null, null, false, false, false);
                var outputs = new IpCardDigitalOutputs(conParams);

                outputs.Reinitialization();
                outputs.SetOutput(1, 1);

                Assert.Equal(2, requests.Count);
                Assert.StartsWith("POST /cgi-bin/checkLogin.cgi HTTP/1.1", requests[0]);
                Assert.Matches(@"\r\n\r\nusername=admin&password=secret&localDate=\d{4}-\d{2}-\d{2}$", requests[0]);
                Assert.StartsWith("POST /cgi-bin/liveview/changeLiveDO.cgi HTTP/1.1", requests[1]);
                Assert.Contains("\r\nCookie: loginUser=admin; sessionId=4711\r\n", requests[1]);
                // The card's type is one more than the state.
                Assert.EndsWith("\r\n\r\ntype=2", requests[1]);
            }
            finally
            {
                card.Stop();
            }
        }
    }
}
