using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The multicast stream of a channel: the sender's steps (MulticastSender.RefreshChannels: the channel's frames
    // taken from its MultiplexedStreamSource, serialized, cut into datagrams and sent over UDP) and the client's
    // (MulticastConnection.ReceiveFrame: datagrams gathered by PacketBuffer, the fragments put back together and
    // deserialized), over the loopback.
    public class MulticastPipelineTests
    {
        private sealed class Camera : ICameraServiceProvider
        {
            public event NewRawFrameEventHandler NewRawFrame;
            public void StartStream(ChannelStreamTypes t) { }
            public void StopStream(ChannelStreamTypes t) { }
            public void Release() { }
            public void SendSound(Gardalor.Frames.Sound.RawSoundFrame frame) { }
            public Gardalor.IpDevices.PTZ.IPtzController GetPtzController() { return null; }
            public Gardalor.IpDevices.IO.IDigitalOutputsController GetDigitalOutputsController() { return null; }
            public void Send(ChannelStreamTypes t, RawFrame f) { NewRawFrame?.Invoke(this, new NewRawFrameEventArgs(t, f)); }
        }

        private static byte[] Body(int length, byte seed)
        {
            return Enumerable.Range(0, length).Select(i => (byte)(i * 7 + seed)).ToArray();
        }

        // The sender's datagrams of each frame its source holds, in order.
        private static List<byte[]> Datagrams(MultiplexedStreamSource source)
        {
            var serializer = new FrameSerializer();
            var packetizer = new UdpPacketizer(BytesMemoryManagerFactory.Create(16 * 1024 * 1024, 512 * 1024), 1400);
            var datagrams = new List<byte[]>();
            foreach (var frame in source.CreateFramesList())
            {
                foreach (var packet in packetizer.ConvertFragmentsToByte(serializer.Serialize(frame)))
                {
                    Assert.True(packet.Length <= 1400);
                    datagrams.Add(packet.Buffer.Skip(packet.Offset).Take(packet.Length).ToArray());
                    packet.Dispose();
                }
                frame.Dispose();
            }
            return datagrams;
        }

        private static MultiplexedStreamSource ChannelSending(params RawFrame[] frames)
        {
            var camera = new Camera();
            var channel = new RealTimeCameraChannel(true, true) { ChannelId = Guid.NewGuid(), CameraService = camera };
            var source = new MultiplexedStreamSource();
            source.AttachStream(channel, ChannelStreamTypes.SubStreamA);
            foreach (var frame in frames)
                camera.Send(ChannelStreamTypes.SubStreamA, frame);
            return source;
        }

        // The client's steps for each datagram; the frames it puts back together.
        private static List<RawFrameWrapper> Receive(IEnumerable<byte[]> datagrams)
        {
            var memory = BytesMemoryManagerFactory.Create(16 * 1024 * 1024, 512 * 1024);
            var buffer = new PacketBuffer(25);
            var parser = new FrameHeaderParser(memory, 1400);
            var deserializer = new FrameDeserializer();
            var frames = new List<RawFrameWrapper>();
            foreach (var datagram in datagrams)
            {
                buffer.AddPacket(memory.CreateReferencedBytesFrom(datagram, 0, datagram.Length));
                var group = buffer.TakeFirstComplete();
                if (group == null)
                    continue;
                var parts = group.CopyParts();
                group.Dispose();
                frames.Add(deserializer.Deserialize(parser.SplitFragments(parts).ToList()).FrameWrapper);
            }
            return frames;
        }

        [Fact]
        public void ChannelFramesSentOverUdpArriveWhole()
        {
            var iBody = Body(5000, 1);
            var pBody = Body(300, 2);
            var source = ChannelSending(new RawH264IFrame(new ByteArrayReference(iBody)), new RawH264PFrame(new ByteArrayReference(pBody)));

            using (var receiver = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ReceiveTimeout = 2000 })
            using (var sender = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                receiver.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                var sent = Datagrams(source);
                Assert.Equal(5, sent.Count);
                foreach (var datagram in sent)
                    sender.SendTo(datagram, receiver.LocalEndPoint);

                var received = new List<byte[]>();
                var buffer = new byte[65000];
                while (received.Count < sent.Count)
                {
                    var length = receiver.Receive(buffer);
                    received.Add(buffer.Take(length).ToArray());
                }

                var frames = Receive(received);
                Assert.Equal(2, frames.Count);
                Assert.IsType<RawH264IFrame>(frames[0].Frame);
                Assert.Equal(iBody, frames[0].UndecodedRefData.Buffer.Skip(frames[0].UndecodedRefData.Offset).Take(frames[0].UndecodedRefData.Length));
                Assert.IsType<RawH264PFrame>(frames[1].Frame);
                Assert.Equal(pBody, frames[1].UndecodedRefData.Buffer.Skip(frames[1].UndecodedRefData.Offset).Take(frames[1].UndecodedRefData.Length));
                // The dependent frame is linked again to the one it follows.
                Assert.Equal(frames[0].Id, frames[1].PrevFrameId);
            }
        }

        [Fact]
        public void FrameMissingADatagramIsDroppedAndTheNextOneComesThrough()
        {
            var source = ChannelSending(new RawH264IFrame(new ByteArrayReference(Body(3000, 3))), new RawH264IFrame(new ByteArrayReference(Body(100, 4))));
            var datagrams = Datagrams(source);
            Assert.Equal(4, datagrams.Count);

            // The first frame's second datagram is lost.
            datagrams.RemoveAt(1);
            var frames = Receive(datagrams);

            Assert.Single(frames);
            Assert.Equal(100, frames[0].UndecodedRefData.Length);
        }

        // The client's own receiver of a channel's multicast stream (MulticastConnection, its ports set as the switching
        // provider's Initialize sets them): a datagram tells it the stream is there, then ReceiveFrame puts the next
        // whole frame's datagrams back together. The datagrams come over the loopback to the port it binds.
        [Fact]
        public void MulticastConnectionTakesTheChannelsFramesWhole()
        {
            var bodies = Enumerable.Range(0, 60).Select(i => Body(3000, (byte)i)).ToList();
            var datagrams = Datagrams(ChannelSending(bodies.Select(b => (RawFrame)new RawH264IFrame(new ByteArrayReference(b))).ToArray()));
            Assert.Equal(180, datagrams.Count);
            int port;
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 0, Guid.Empty, false, false, false, false, null, null,
                false, false, false, false, null, null, null, null, false, false, false) { IsMulticast = true, MulticastGroup = "239.255.77.77" };
            var connection = new MulticastConnection(conParams, new SubStreamParameters(StreamTypes.Primary));
            // No server configuration: the connection finds no server for the channel and sends it no keep-alive.
            typeof(MulticastConnection).GetMethod("Initialize", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(connection, new object[] { port, port, null });
            var sender = new Thread(() =>
            {
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                    for (var i = 0; i < datagrams.Count; i++)
                    {
                        socket.SendTo(datagrams[i], new IPEndPoint(IPAddress.Loopback, port));
                        if (i % 3 == 2)
                            Thread.Sleep(15);
                    }
            }) { IsBackground = true };
            sender.Start();
            try
            {
                Assert.True(connection.IsAvailable());
                RawFrameWrapper frame = null;
                for (var i = 0; i < 10 && frame == null; i++)
                    frame = connection.ReceiveFrame();
                Assert.NotNull(frame);
                Assert.IsType<RawH264IFrame>(frame.Frame);
                var received = frame.UndecodedRefData.Buffer.Skip(frame.UndecodedRefData.Offset).Take(frame.UndecodedRefData.Length).ToArray();
                Assert.Contains(bodies, b => b.SequenceEqual(received));
                Assert.True(connection.CanContinue());
            }
            finally
            {
                sender.Join();
                // Closes the socket (and would tell the channel's server that this client leaves).
                connection.Start();
            }
        }
    }
}
