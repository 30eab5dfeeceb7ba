using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using Xunit;

namespace Backend.Tests
{
    public class GatewayHlsTests : IClassFixture<GatewayFixture>
    {
        readonly GatewayFixture _gateway;

        readonly string _credentials;

        public GatewayHlsTests(GatewayFixture gateway)
        {
            _gateway = gateway;
            _credentials = "channelid=" + gateway.ChannelId + "&login=operator&password=" + gateway.Password;
        }

        // A player asks for the channel's HLS session, then reads its playlist and a segment.
        [Fact]
        public void GatewayServesAPlaylistAndSegmentsOfAChannelsLiveVideo()
        {
            // The session: the name of its playlist once the first segment is cut. (Written by a UTF-8 writer: the
            // name follows the byte order mark, which a reader of the text drops.)
            var playList = new StreamReader(new MemoryStream(_gateway.Get("hls/?" + _credentials))).ReadToEnd();
            Assert.Matches("^[0-9a-f]{32}\\.m3u8$", playList);

            // A player reads the playlist and its segments with the user's credentials (the password's hash).
            var basic = "operator:" + _gateway.Password;
            var lines = Encoding.UTF8.GetString(_gateway.Get("hls/" + playList, basicCredentials: basic)).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("#EXTM3U", lines[0]);
            Assert.Contains("#EXT-X-MEDIA-SEQUENCE:0", lines);
            var duration = double.Parse(lines.First(l => l.StartsWith("#EXTINF:")).Substring(8).TrimEnd(','), System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(duration, 1.9, 2.1);
            var segment = lines.First(l => !l.StartsWith("#"));
            Assert.Equal(playList.Substring(0, 32) + "0.ts", segment);

            // An MPEG transport stream: 188-byte packets, its program's table naming an H.264 stream (type 0x1B), and
            // the key frame's slice in its packets.
            var ts = _gateway.Get("hls/" + segment, basicCredentials: basic);
            Assert.True(ts.Length > 0 && ts.Length % 188 == 0);
            Assert.True(Enumerable.Range(0, ts.Length / 188).All(p => ts[p * 188] == 0x47));
            var pmt = Enumerable.Range(0, ts.Length / 188).Select(p => ts.Skip(p * 188).Take(188).ToArray())
                .First(p => ((p[1] & 0x1F) << 8 | p[2]) == 0x1000);
            Assert.Equal(0x1B, pmt[5 + 12]);
            var slice = GatewayFixture.KeyFrame.Skip(36).Take(8).ToArray();
            Assert.Contains(Enumerable.Range(0, ts.Length - slice.Length), i => ts.Skip(i).Take(slice.Length).SequenceEqual(slice));
        }

        // A player that has fetched the playlist's newest segment asks for the playlist again before the next segment is
        // cut: the playlist keeps its last four segments, its sequence moved on past the ones dropped.
        [Fact]
        public void APlaylistKeepsItsLastSegmentsAfterThePlayerFetchedTheNewest()
        {
            var storage = new SymeZo.Hls.HlsMediaSegmentsStorage(new SymeZo.Hls.HlsWorkerParameters("live.m3u8", Guid.NewGuid(), null,
                StreamTypes.Main, false, true, 1, DateTime.MinValue, false));
            var start = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
            for (var i = 0; i < 7; i++)
                storage.AddSegment(new SymeZo.Hls.MpegTranportStreamSegment("live" + i + ".ts", new byte[188], 2, start.AddSeconds(2 * i), start.AddSeconds(2 * i + 2), 0));
            storage.GetHlsPlayListWithLifeTime("live.m3u8");
            storage.GetHlsSegmentWithLifeTimeByName("live6.ts");

            var lines = Encoding.UTF8.GetString(storage.GetHlsPlayListWithLifeTime("live.m3u8").Bytes).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Contains("#EXT-X-MEDIA-SEQUENCE:3", lines);
            Assert.Equal(new[] { "live3.ts", "live4.ts", "live5.ts", "live6.ts" }, lines.Where(l => !l.StartsWith("#")));
        }

        // Wrong credentials are refused before a session is opened (naming the scheme a player answers with); a
        // playlist of a session the gateway does not hold is answered with nothing.
        [Fact]
        public void GatewayRefusesWrongCredentialsAndUnknownSessions()
        {
            var refused = Assert.Throws<WebException>(() => _gateway.Get("hls/?channelid=" + _gateway.ChannelId + "&login=operator&password=" + MD5Helper.MD5Hash("wrong")));
            var response = (HttpWebResponse)refused.Response;
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            Assert.StartsWith("Basic", response.Headers[HttpResponseHeader.WwwAuthenticate]);
            Assert.Empty(_gateway.Get("hls/" + Guid.NewGuid().ToString("N") + ".m3u8", basicCredentials: "operator:" + _gateway.Password));
        }

        // The channel's picture for a web page ("site"): a frame decoded, and encoded as JPEG at the camera's size.
        [Fact]
        public void GatewayAnswersAChannelsPictureAsJpeg()
        {
            using (var picture = new Bitmap(new MemoryStream(_gateway.Get("site?" + _credentials + "&resolutionx=320&resolutiony=240"))))
            {
                Assert.Equal(32, picture.Width);
                Assert.Equal(32, picture.Height);
                // The key frame's picture: dark on the left, bright on the right.
                Assert.True(picture.GetPixel(2, 16).GetBrightness() < 0.3);
                Assert.True(picture.GetPixel(29, 16).GetBrightness() > 0.7);
            }
        }

        // The channel's live video as FLV: the header, the stream's metadata, the H.264 decoder configuration from the
        // key frame's parameter sets, then the frames' tags.
        [Fact]
        public void GatewayStreamsAChannelsLiveVideoAsFlv()
        {
            var flv = _gateway.Get("flv?" + _credentials, 1000);
            Assert.Equal("FLV", Encoding.ASCII.GetString(flv, 0, 3));
            var metadata = 13;
            Assert.Equal(0x12, flv[metadata]);
            Assert.Contains("onMetaData", Encoding.ASCII.GetString(flv, metadata, 40));
            var decoderConfiguration = metadata + 11 + (flv[metadata + 1] << 16 | flv[metadata + 2] << 8 | flv[metadata + 3]) + 4;
            Assert.Equal(9, flv[decoderConfiguration]);
            // AVC key frame (0x17), sequence header (0), the composition time (3 bytes), configuration version 1, then
            // the SPS's profile (0x42).
            var configuration = flv.Skip(decoderConfiguration + 11).Take(7).ToArray();
            Assert.Equal(new byte[] { 0x17, 0, 1, 0x42 }, new[] { configuration[0], configuration[1], configuration[5], configuration[6] });
        }
    }

    // The HLS gateway (098, SymeZo.exe) started as its server starts it (its settings and the server's id), over the
    // configuration the server keeps. Its channel is another server's: the gateway takes the channel's video from the
    // server holding it, and a stand-in for that server on 127.0.0.1 answers the gateway's proxy requests with a
    // camera's H.264 key frames, 30 a second.
    public sealed class GatewayFixture : IDisposable
    {
        // A key frame of 32 x 32 as libavcodec's x264 encoder writes it: its parameter sets (the first 33 bytes), then
        // the IDR slice (CpuDecodingTests' key frame).
        public static readonly byte[] KeyFrame = Convert.FromBase64String("AAAAAWdCwAraJaEAAAMAAQAAAwAyjxImoAAAAAFozg/IAAABZYiEOiYoAAjHyYoAAl5V14A=");

        readonly string _backup = Path.Combine(AppDataLocator.GetAppDataPath(), "ConfigStorageBackup", "BackupConfig.CmnConf");
        readonly byte[] _previousBackup;
        readonly HttpListener _holder = new HttpListener();
        readonly Process _gateway;

        public readonly Guid ChannelId;
        public readonly string Password = MD5Helper.MD5Hash("pw");
        public readonly string Url;

        static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        public GatewayFixture()
        {
            int holderPort = FreePort(), gatewayPort = FreePort();
            Url = "http://127.0.0.1:" + gatewayPort + "/";
            var config = new CommonConfig("system");
            var holder = new SecServer { Name = "holder", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = holderPort } };
            config.AddServer(holder);
            var channel = new SecChannel
            {
                Name = "camera",
                IsProxyEnabled = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            ChannelId = channel.Id;
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
            config.ChannelsBindings[channel.Id] = new ChannelBindings { ServerId = holder.Id };
            config.AddUser(new User { Name = "operator", PassHash = Password, Group = new UserGroup { Name = "Operators", CanReceiveMainStream = true } });
            // The server's backup of the system's configuration, which the gateway reads (one there before is put back
            // at the end).
            if (File.Exists(_backup))
                _previousBackup = File.ReadAllBytes(_backup);
            Assert.True(new CycledFileKeeper<CommonConfig>(_backup, null, false, false).TrySaveData(config));

            _holder.Prefixes.Add("http://127.0.0.1:" + holderPort + "/");
            _holder.Start();
            new Thread(HoldChannel) { IsBackground = true }.Start();

            var settings = BinarySerializer.TrySerializeToBase64(new GatewaySettings { Port = gatewayPort });
            _gateway = Process.Start(new ProcessStartInfo("mono", "SymeZo.exe -settings " + settings + " -serverid " + holder.Id)
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            var output = new StringBuilder();
            _gateway.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            _gateway.ErrorDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            _gateway.BeginOutputReadLine();
            _gateway.BeginErrorReadLine();
            for (var i = 0; i < 300 && !_gateway.HasExited; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", gatewayPort))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            Dispose();
            lock (output)
                throw new InvalidOperationException("The gateway did not start: " + output);
        }

        // The channel's server: each proxy request is answered with the next half second of the camera's frames.
        void HoldChannel()
        {
            var first = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
            long sent = 0;
            try
            {
                while (_holder.IsListening)
                {
                    var context = _holder.GetContext();
                    if (BinarySerializer.Deserialize5(context.Request.InputStream) is ProxyRequest)
                        for (var i = 0; i < 15; i++, sent++)
                        {
                            var frame = new RawH264IFrame(new ByteArrayReference(KeyFrame), KeyFrame.Take(33).ToArray())
                            {
                                TimeStamp = first.AddTicks(sent * TimeSpan.TicksPerSecond / 30)
                            };
                            BinarySerializer.Serialize(context.Response.OutputStream, new FrameRef(new RawFrameWrapper(frame), ChannelId));
                        }
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // closed by the fixture
            }
        }

        // The first bytes of an answer (its streams do not end by themselves), or all of a shorter one.
        public byte[] Get(string path, int atMost = int.MaxValue, string basicCredentials = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url + path);
            request.Timeout = 90000;
            request.ReadWriteTimeout = 90000;
            if (basicCredentials != null)
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(basicCredentials));
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            using (var body = new MemoryStream())
            {
                var buffer = new byte[4096];
                int read;
                while (body.Length < atMost && (read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, atMost - body.Length))) > 0)
                    body.Write(buffer, 0, read);
                request.Abort();
                return body.ToArray();
            }
        }

        public void Dispose()
        {
            if (!_gateway.HasExited)
                _gateway.Kill();
            _gateway.WaitForExit(10000);
            _holder.Close();
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(_backup), Path.GetFileName(_backup) + "*"))
                File.Delete(file);
            if (_previousBackup != null)
                File.WriteAllBytes(_backup, _previousBackup);
        }
    }
}
