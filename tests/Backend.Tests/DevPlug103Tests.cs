using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.EverFocus.Models.EvFocusEan.Video;
using Xunit;

namespace Backend.Tests
{
    // Issues 24, 29-31 (part everfocus24, session 24): the EverFocus plug-in (006 EverFocusPlugin.cs) loaded by the
    // server's plug-in host, and its cgiStream driver (CgiStreamProvider2 on StreamProviderBase6 and DevEverFocus.cs'
    // CgiStreamClient) streaming from a stand-in camera on 127.0.0.1 through a channel of its EAN 850A type.
    [Collection("LogFacade.LogManager")] // the plug-ins and their drivers log through the host's camera log manager
    public class DevPlug103Tests
    {
        private const string Ean850AType = "E2644BF6-706A-432B-B5BB-CA73E09E7931";
        private static readonly byte[] AccessUnit = { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x80, 0, 0, 0, 1, 0x68, 0xC0, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x21, 0x10 };

        private static string ReadRequest(Stream stream)
        {
            var bytes = new List<byte>();
            while (bytes.Count < 4 || !bytes.Skip(bytes.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                bytes.Add((byte)b);
            }
            return Uri.UnescapeDataString(Encoding.ASCII.GetString(bytes.ToArray()));
        }

        // One cgiStream packet: the 48-byte header (signature, payload length big-endian, channel byte 15), the payload
        // and the 4-byte trailer.
        private static byte[] Packet(byte channel, byte[] payload)
        {
            var header = new byte[48];
            new byte[] { 0xA7, 0x4F, 0x80, 0xE6 }.CopyTo(header, 0);
            header[6] = (byte)(payload.Length >> 8);
            header[7] = (byte)payload.Length;
            header[15] = channel;
            return header.Concat(payload).Concat(new byte[4]).ToArray();
        }

        // An EverFocus camera's cgiStream CGI on loopback: notes each request; answers the settings query, the channel
        // selection (with the session id "CID", when cid is given) and the session's stream (its video packets, endless).
        private static TcpListener CgiStreamCamera(List<string> requests, string cid)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    for (;;)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            string request = ReadRequest(stream);
                            lock (requests) requests.Add(request);
                            try
                            {
                                string body = request.Contains("00010601") && cid != null ? "<CMD>00010601<CID>" + cid + "</CID></CMD>"
                                    : "<CMD>00030102<STREAMID>1<FORMAT>H264</FORMAT></STREAMID></CMD>";
                                if (!request.Contains("sessionid="))
                                {
                                    var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/xml\r\n\r\n" + body);
                                    stream.Write(answer, 0, answer.Length);
                                    continue;
                                }
                                var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: application/octet-stream\r\n\r\n");
                                stream.Write(head, 0, head.Length);
                                var packets = Packet(0x91, new byte[] { 1, 2 }).Concat(Packet(0x86, AccessUnit)).ToArray();
                                for (;; Thread.Sleep(40))
                                    stream.Write(packets, 0, packets.Length);
                            }
                            catch (IOException) { } // the driver hung up
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void ServersPluginHostRegistersTheEverFocusTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("EverFocus EAN 850A", types[new Guid(Ean850AType)].DevTypeBrandName + " " + types[new Guid(Ean850AType)].DevTypeModelName);
            Assert.Equal("EverFocus EAN 23xx, EDN 22xx", types[new Guid("1C0E3BA7-8C39-4E32-8BD7-4D00EC80CAC9")].DevTypeBrandName + " " + types[new Guid("1C0E3BA7-8C39-4E32-8BD7-4D00EC80CAC9")].DevTypeModelName);
        }

        // cgiStream: an EAN 850A JPEG channel asks the camera's CGI for stream 1 ("01:01"), opens the session the answer's
        // CID names and hands on the video packets (channel byte 0x86, folded to 0x85) as H.264 frames; the sound
        // packets (0x91) are not asked for.
        [Fact]
        public void Ean850AChannelStreamsTheCamerasCgiStreamSession()
        {
            var requests = new List<string>();
            var camera = CgiStreamCamera(requests, "4711");
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid(Ean850AType),
                Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.Jpeg },
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            CameraStreamBase driver = null;
            try
            {
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                Assert.IsType<CgiStreamProvider2>(driver);
                lock (frames)
                {
                    var data = Assert.IsAssignableFrom<Gardalor.Frames.Video.RawH264Frame>(frames[0].Frame).UndecodedRefData;
                    Assert.Contains((byte)0x65, data.Buffer.Skip(data.Offset).Take(data.Length));
                }
                lock (requests)
                {
                    var session = requests.SkipWhile(r => !r.Contains("<CMD>00010601")).ToList();
                    Assert.Contains("<STREAM>01:01</STREAM>", session[0]);
                    Assert.StartsWith("GET /cgi-bin/cgiStream?sessionid=4711&video=1 ", session[1]);
                    Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")), session[1]);
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        // The session opens only with a session id: an answer to the channel selection without CID ends the open before
        // the stream is asked for.
        [Fact]
        public void SessionWithoutSessionIdDoesNotOpenTheStream()
        {
            var requests = new List<string>();
            var camera = CgiStreamCamera(requests, null);
            try
            {
                var client = new CgiStreamClient(new NetworkCredential("admin", "secret"), "127.0.0.1", ((IPEndPoint)camera.LocalEndpoint).Port, 2, false, 10000, EanStreamType.VideoOnly, 133, 145);
                Assert.False(client.Open());
                lock (requests)
                {
                    Assert.Equal(2, requests.Count);
                    Assert.Contains("<STREAM>02:02</STREAM>", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
