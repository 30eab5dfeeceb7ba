using System;
using System.Diagnostics;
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
    // The HLS gateway (098, SymeZo.exe) started as its server starts it (its settings and the server's id), over the
    // configuration the server keeps: a player asks for a channel's HLS session, then reads its playlist and a
    // segment. The gateway takes the channel's video from the server holding it: a stand-in for that server on
    // 127.0.0.1 answers the gateway's proxy requests with a camera's H.264 key frames.
    public class GatewayHlsTests
    {
        // A key frame of 32 x 32 as libavcodec's x264 encoder writes it: its parameter sets (the first 33 bytes), then
        // the IDR slice (CpuDecodingTests' key frame).
        static readonly byte[] KeyFrame = Convert.FromBase64String("AAAAAWdCwAraJaEAAAMAAQAAAwAyjxImoAAAAAFozg/IAAABZYiEOiYoAAjHyYoAAl5V14A=");

        static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        // The channel's server: each proxy request is answered with the next half second of 30 frames a second.
        static Thread HoldingServer(HttpListener listener, Guid channelId)
        {
            var thread = new Thread(() =>
            {
                var first = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
                long sent = 0;
                try
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        if (BinarySerializer.Deserialize5(context.Request.InputStream) is ProxyRequest)
                            for (var i = 0; i < 15; i++, sent++)
                            {
                                var frame = new RawH264IFrame(new ByteArrayReference(KeyFrame), KeyFrame.Take(33).ToArray())
                                {
                                    TimeStamp = first.AddTicks(sent * TimeSpan.TicksPerSecond / 30)
                                };
                                BinarySerializer.Serialize(context.Response.OutputStream, new FrameRef(new RawFrameWrapper(frame), channelId));
                            }
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // closed by the test
                }
            }) { IsBackground = true };
            thread.Start();
            return thread;
        }

        static byte[] Get(string url, string basicCredentials = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 90000;
            if (basicCredentials != null)
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(basicCredentials));
            using (var response = request.GetResponse())
            using (var body = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(body);
                return body.ToArray();
            }
        }

        [Fact]
        public void GatewayServesAPlaylistAndSegmentsOfAChannelsLiveVideo()
        {
            int holderPort = FreePort(), gatewayPort = FreePort();
            var config = new CommonConfig("system");
            var holder = new SecServer { Name = "holder", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = holderPort } };
            config.AddServer(holder);
            var channel = new SecChannel { Name = "camera", IsProxyEnabled = true };
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
            config.ChannelsBindings[channel.Id] = new ChannelBindings { ServerId = holder.Id };
            var password = MD5Helper.MD5Hash("pw");
            config.AddUser(new User { Name = "operator", PassHash = password, Group = new UserGroup { Name = "Operators" } });
            // The server's backup of the system's configuration, which the gateway reads.
            var backup = Path.Combine(AppDataLocator.GetAppDataPath(), "ConfigStorageBackup", "BackupConfig.CmnConf");
            Assert.True(new CycledFileKeeper<CommonConfig>(backup, null, false, false).TrySaveData(config));

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + holderPort + "/");
            listener.Start();
            HoldingServer(listener, channel.Id);

            var settings = BinarySerializer.TrySerializeToBase64(new GatewaySettings { Port = gatewayPort });
            var gateway = Process.Start(new ProcessStartInfo("mono", "SymeZo.exe -settings " + settings + " -serverid " + holder.Id)
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            var output = new StringBuilder();
            gateway.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            gateway.ErrorDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            gateway.BeginOutputReadLine();
            gateway.BeginErrorReadLine();
            try
            {
                var url = "http://127.0.0.1:" + gatewayPort + "/hls/";
                var started = false;
                for (var i = 0; i < 300 && !started && !gateway.HasExited; i++)
                {
                    try
                    {
                        using (new TcpClient("127.0.0.1", gatewayPort))
                            started = true;
                    }
                    catch (SocketException)
                    {
                        Thread.Sleep(100);
                    }
                }
                lock (output)
                    Assert.True(started, output.ToString());

                // The session: the name of its playlist once the first segment is cut.
                // (Written by a UTF-8 writer: the name follows the byte order mark, which a reader of the text drops.)
                var playList = new StreamReader(new MemoryStream(Get(url + "?channelid=" + channel.Id + "&login=operator&password=" + password))).ReadToEnd();
                Assert.Matches("^[0-9a-f]{32}\\.m3u8$", playList);

                // A player reads the playlist and its segments with the user's credentials (the password's hash).
                var lines = Encoding.UTF8.GetString(Get(url + playList, "operator:" + password)).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal("#EXTM3U", lines[0]);
                Assert.Contains("#EXT-X-MEDIA-SEQUENCE:0", lines);
                var duration = double.Parse(lines.First(l => l.StartsWith("#EXTINF:")).Substring(8).TrimEnd(','), System.Globalization.CultureInfo.InvariantCulture);
                Assert.InRange(duration, 1.9, 2.1);
                var segment = lines.First(l => !l.StartsWith("#"));
                Assert.Equal(playList.Substring(0, 32) + "0.ts", segment);

                // An MPEG transport stream: 188-byte packets, its program's table naming an H.264 stream (type 0x1B),
                // and the key frame's slice in its packets.
                var ts = Get(url + segment, "operator:" + password);
                Assert.True(ts.Length > 0 && ts.Length % 188 == 0);
                Assert.True(Enumerable.Range(0, ts.Length / 188).All(p => ts[p * 188] == 0x47));
                var pmt = Enumerable.Range(0, ts.Length / 188).Select(p => ts.Skip(p * 188).Take(188).ToArray())
                    .First(p => ((p[1] & 0x1F) << 8 | p[2]) == 0x1000);
                Assert.Equal(0x1B, pmt[5 + 12]);
                var slice = KeyFrame.Skip(36).Take(8).ToArray();
                Assert.True(Enumerable.Range(0, ts.Length - slice.Length).Any(i => ts.Skip(i).Take(slice.Length).SequenceEqual(slice)));
            }
            finally
            {
                if (!gateway.HasExited)
                    gateway.Kill();
                gateway.WaitForExit(10000);
                listener.Close();
            }
        }
    }
}
