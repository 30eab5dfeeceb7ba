using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The server's RTSP port (RtspServerHost) serving a channel's archive to an RTSP client on 127.0.0.1, the archive
    // handed over by stand-in archive receivers.
    public class RtspServerHostTests
    {
        static readonly byte[] Sps = { 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA8, 0x28, 0x0F, 0x64 };

        static readonly byte[] Pps = { 0x68, 0xCE, 0x3C, 0x80 };

        // The archive as the server's receivers hand it over: one H.264 key frame (its parameter sets beside it) at the
        // time asked for, then the end notice.
        sealed class Receiver : ArchiveFramesReceiverBase
        {
            public Receiver(ArchiveFramesReceiverParams p, Gardalor.Archiving.FrameCallback d, int max) : base(p, d, max) { }

            protected override void ExecuteReceiving(object state)
            {
                try
                {
                    var p = (ArchiveFramesReceiverParams)state;
                    var key = RawFrameWrapper.CreateFromRawFrame(new RawH264IFrame(new ByteArrayReference(new byte[] { 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x21 })));
                    key.SetAdditionalData(Join(new byte[] { 0, 0, 0, 1 }, Sps, new byte[] { 0, 0, 0, 1 }, Pps));
                    using (var m = new ArchiveFramesMessage(p.SessionId, FrameTypes.Video, new FrameRef(key, p.ChannelId), p.VideoLink))
                        FramesDistributor.SendMessage(m);
                    FramesDistributor.SendMessage(new ArchiveFramesMessage(p.SessionId, FrameTypes.Video, null, null, true));
                    FramesDistributor.SetCompleted(true);
                }
                catch (Exception)
                {
                    // The test side may have closed the server meanwhile.
                }
            }
        }

        sealed class Fabric : ArchiveFramesReceiverFabric
        {
            public volatile ArchiveFramesReceiverParams Asked;
            public volatile User AskedAs;

            public ArchiveFramesReceiverBase GetFramesReceiver(ArchiveFramesReceiverParams receiverParams, Gardalor.Archiving.FrameCallback framesDistributor,
                int maxBufferedVideoFrames, User user = null, string forceServerUrl = null)
            {
                Asked = receiverParams;
                AskedAs = user;
                return new Receiver(receiverParams, framesDistributor, maxBufferedVideoFrames);
            }
        }

        static byte[] Join(params byte[][] parts)
        {
            var all = new System.Collections.Generic.List<byte>();
            foreach (var part in parts) all.AddRange(part);
            return all.ToArray();
        }

        // No sound is exported here, so no sound converter is made use of.
        sealed class NoDecoding : FrameDecodingService
        {
            public RawFrameWrapper CreateRawFrame(FrameTypes ft, FrameEncodingFormats ef, ReusableArray<byte> undecData) { throw new NotSupportedException(); }
            public DecodedAsyncDistributor CreateCpuAsyncDistributor(IRawFramesProvider rawFramesProvider, ChannelStreamTypes channelStreamType, IFrameSubscriber subscriber) { throw new NotSupportedException(); }
            public ISoundConverter CreateSoundConverter() { return null; }
            public Gardalor.Sound.ISoundEncoderFabric CreateSoundEncoderFabric() { throw new NotSupportedException(); }
            public IAudioDecoder CreateSoundDecoder(bool option = false) { throw new NotSupportedException(); }
        }

        static string Exchange(NetworkStream stream, string request)
        {
            var bytes = Encoding.UTF8.GetBytes(request);
            stream.Write(bytes, 0, bytes.Length);
            var buffer = new byte[8192];
            return Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
        }

        // A client of the server's RTSP port asks for a channel's archive: OPTIONS is answered, and DESCRIBE of the
        // archive url (the user's login in it) is answered with the track the archive's key frame describes.
        [Fact]
        public void AnRtspClientIsAnsweredTheArchiveTrackOfTheChannelItDescribes()
        {
            var config = new CommonConfig();
            var channel = new SecChannel { Name = "cam", ArchiveEnabled = true };
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
            var guards = new UserGroup { Name = "Guards" };
            config.AddUserGroup(guards);
            config.AddUser(new User { Name = "guard", PassHash = MD5Helper.MD5Hash("pass"), Group = guards });
            var holder = new CommonConfigHolder(config);
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var fabric = new Fabric();

            using (var host = new RtspServerHost(fabric, new NoDecoding(), new Authorizator(holder), new ChannelsConfigReader(holder), false, port, 5000))
            {
                host.Start();
                using (var client = new TcpClient())
                {
                    for (var i = 0; !client.Connected; i++)
                    {
                        try { client.Connect(IPAddress.Loopback, port); }
                        catch (SocketException) { if (i == 50) throw; System.Threading.Thread.Sleep(100); }
                    }
                    client.ReceiveTimeout = 10000;
                    var stream = client.GetStream();
                    var url = "rtsp://127.0.0.1:" + port + "/rtsp?channelid=" + channel.Id + "&mode=archive&starttime=01.02.2026%209:05:00&login=guard&password=" + MD5Helper.MD5Hash("pass");

                    Assert.Contains("Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN", Exchange(stream, "OPTIONS " + url + " RTSP/1.0\r\nCSeq: 1\r\n\r\n"));
                    var sdp = Exchange(stream, "DESCRIBE " + url + " RTSP/1.0\r\nCSeq: 2\r\nAccept: application/sdp\r\n\r\n");

                    Assert.StartsWith("RTSP/1.0 200 OK", sdp);
                    Assert.Contains("a=rtpmap:96 H264/90000", sdp);
                    Assert.Contains("profile-level-id=42001E;", sdp);
                    Assert.Contains("sprop-parameter-sets=" + Convert.ToBase64String(Sps) + "," + Convert.ToBase64String(Pps), sdp);
                    Assert.Equal(channel.Id, fabric.Asked.ChannelId);
                    Assert.Equal(new DateTime(2026, 2, 1, 9, 5, 0, DateTimeKind.Utc), fabric.Asked.VideoLink.timestmp);
                    Assert.Equal("guard", fabric.AskedAs.Name);
                }
            }
        }
    }
}
