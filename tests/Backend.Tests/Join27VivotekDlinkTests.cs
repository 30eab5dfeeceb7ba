using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31 (part vivdlink27, session 27): D-Link and Vivotek plug-in names that were aliased to built classes of
    // other work, now run through the first commit's own drivers, from stand-in cameras on 127.0.0.1.
    [Collection("LogFacade.LogManager")] // the drivers log through the host's camera log manager
    public class Join27VivotekDlinkTests
    {
        private static readonly Guid DcsSeries7xxxType = new Guid("239DEB40-4EC4-4E95-B055-61DBD780199C");

        // A stand-in web camera: each GET is answered by the first handler whose path its request line starts with; the
        // handler writes the whole answer and may hold the connection open.
        internal static TcpListener WebCamera(List<string> requests, Dictionary<string, Action<NetworkStream>> pages)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        new Thread(() =>
                        {
                            try
                            {
                                using (client)
                                using (var stream = client.GetStream())
                                {
                                    var head = new StringBuilder();
                                    while (!head.ToString().EndsWith("\r\n\r\n"))
                                    {
                                        int b = stream.ReadByte();
                                        if (b < 0)
                                            return;
                                        head.Append((char)b);
                                    }
                                    string line = head.ToString().Substring(0, head.ToString().IndexOf("\r\n"));
                                    lock (requests) requests.Add(line);
                                    var page = pages.FirstOrDefault(p => line.StartsWith("GET " + p.Key));
                                    if (page.Value != null)
                                        page.Value(stream);
                                    else
                                        Text("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n")(stream);
                                }
                            }
                            catch (Exception) { } // the client hung up
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        internal static Action<NetworkStream> Text(string answer)
        {
            return stream => { var bytes = Encoding.ASCII.GetBytes(answer); stream.Write(bytes, 0, bytes.Length); };
        }

        internal static Action<NetworkStream> Page(string text)
        {
            return Text("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + text.Length + "\r\nConnection: close\r\n\r\n" + text);
        }

        // AudioStreamProvider6 (the NIPCA cameras' sound): the audio profile of /config/stream_info.cgi, its packets led
        // by the 0,0,1,0xF6 codec header (codec, channels, rate, bits at +28, big-endian) that picks the codec.
        [Fact]
        public void NipcaSoundChannelReadsTheAudioProfileAndDecodesByTheCodecHeader()
        {
            var requests = new List<string>();
            var payload = Enumerable.Range(0, 320).Select(i => (byte)i).ToArray();
            var header = new byte[40];
            new byte[] { 0, 0, 1, 0xF6 }.CopyTo(header, 0);
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(40)).CopyTo(header, 4);
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(payload.Length)).CopyTo(header, 8);
            var codec = (ushort)MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Audio.DLink_NIPCA_AudioCodecType.MU_LAW;
            header[28] = (byte)(codec >> 8); header[29] = (byte)codec;
            header[31] = 1; // channels
            header[32] = 8000 >> 8; header[33] = 8000 & 0xFF; // sample rate
            header[35] = 8; // bits per sample
            var packet = header.Concat(payload).ToArray();
            var pages = new Dictionary<string, Action<NetworkStream>>
            {
                { "/common/info.cgi", Page("model=DCS-2132L\n") },
                { "/config/stream_info.cgi", Page("vprofilenum=1\nvprofile1=H.264\nvprofileurl1=video1.sdp\naprofilenum=1\naprofile1=G.711\naprofileurl1=/audio.cgi\n") },
                { "/audio.cgi", stream =>
                    {
                        Text("HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\n\r\n")(stream);
                        while (true)
                        {
                            stream.Write(packet, 0, packet.Length);
                            Thread.Sleep(20);
                        }
                    } }
            };
            var camera = WebCamera(requests, pages);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = DcsSeries7xxxType, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "admin", IsSoundOn = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.PrimarySecondary);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimarySecondary);
                try
                {
                    Assert.Equal("AudioStreamProvider6", driver.GetType().Name);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests));
                    lock (frames)
                    {
                        var frame = Assert.IsType<Gardalor.Frames.Sound.RawG711UFrameEx>(frames[0].Frame);
                        var data = frame.UndecodedRefData;
                        Assert.Equal(payload.Take(data.Length), data.Buffer.Skip(data.Offset).Take(data.Length));
                    }
                    lock (requests)
                        Assert.Contains("GET /audio.cgi HTTP/1.1", requests);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
