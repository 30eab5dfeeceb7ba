using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The camera service (CameraService) over the streams a device plug-in registers: the main stream started and its
    // frames handed on under the started type, a main stream and its sound sharing one stream, and the sound sent to
    // the camera's loudspeaker stream (directly, and over the sound queue of SoundQueueStreamBase, which drops what
    // overflows).
    [Collection("LogFacade.LogManager")]
    public class CameraServiceTests
    {
        private static readonly byte[] Jpeg1 = { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };

        private static readonly byte[] Jpeg2 = { 0xFF, 0xD8, 9, 8, 7, 0xFF, 0xD9 };

        // A camera's MJPEG page on loopback, answering one connection.
        private static TcpListener MjpegCamera(out int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        stream.Read(new byte[4096], 0, 4096);
                        var answer = new MemoryStream();
                        var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=b\r\n\r\n");
                        answer.Write(head, 0, head.Length);
                        foreach (var jpeg in new[] { Jpeg1, Jpeg2, Jpeg1 })
                        {
                            var part = Encoding.ASCII.GetBytes("--b\r\nContent-Type: image/jpeg\r\n\r\n");
                            answer.Write(part, 0, part.Length);
                            answer.Write(jpeg, 0, jpeg.Length);
                            answer.Write(new byte[] { 0x0D, 0x0A }, 0, 2);
                        }
                        stream.Write(answer.ToArray(), 0, (int)answer.Length);
                        Thread.Sleep(5000);
                    }
                }
                catch (Exception)
                {
                    // The test ended first.
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The stream class a device plug-in registers for its main stream.
        private class MjpegStream : HttpStreamProviderBase
        {
            public MjpegStream(ConnectionParameters conParams, SubStreamParameters subParams)
                : base(conParams, subParams)
            {
            }

            protected override string GetMediaPath() => "/mjpg/video.mjpg";

            protected override void ProcessChunk(Basic.Data.ByteDataChunk chunk, string contentType, Dictionary<string, string> headers)
            {
                PushFrame(new RawMJPEGFrame(memoryManager.CreateReferencedBytesFrom(chunk.Buffer, chunk.BeginOffset, chunk.Length)) { TimeStamp = DateTime.UtcNow });
            }
        }

        private static ConnectionParameters Camera(int port)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "camservice-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        [Fact]
        public void CameraServiceStartsThePluginsMainStreamAndHandsOnItsFramesUnderTheStartedType()
        {
            int port;
            var listener = MjpegCamera(out port);
            var service = new CameraService(Camera(port), new[] { new SubStreamParameters(StreamTypes.Primary) });
            service.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(MjpegStream);
            var frames = new List<NewRawFrameEventArgs>();
            var events = new List<RawEvent>();
            var twoFrames = new ManualResetEventSlim();
            service.NewRawFrame += (sender, e) =>
            {
                lock (frames)
                {
                    frames.Add(e);
                    if (frames.Count == 2)
                        twoFrames.Set();
                }
            };
            service.NewRawEvent += (sender, e) => { lock (events) events.Add(e.Event); };
            try
            {
                service.StartStream(ChannelStreamTypes.Primary);
                Assert.True(twoFrames.Wait(20000));
                Assert.True(service.GetStream(ChannelStreamTypes.Primary).IsConnected);
            }
            finally
            {
                LiveStreamStop.Await(() => service.StopStream(ChannelStreamTypes.Primary), service.GetStream(ChannelStreamTypes.Primary));
                listener.Stop();
            }

            Assert.False(service.IsStreamActive(ChannelStreamTypes.Primary));
            lock (frames)
            {
                Assert.All(frames, f => Assert.Equal(ChannelStreamTypes.Primary, f.StreamType));
                Assert.Equal(Jpeg1, frames[0].Frame.UndecodedRefData.Buffer.Skip(frames[0].Frame.UndecodedRefData.Offset).Take(frames[0].Frame.UndecodedRefData.Length).ToArray());
                Assert.Equal(Jpeg2, frames[1].Frame.UndecodedRefData.Buffer.Skip(frames[1].Frame.UndecodedRefData.Offset).Take(frames[1].Frame.UndecodedRefData.Length).ToArray());
            }
            lock (events)
                Assert.Contains(events, e => e is EstablishedPhysicalConnectionDeviceEvent);
        }

        // A plug-in's stream that gives its camera's video and sound (FrameSourceDevice, so one connection is shared),
        // and a video frame of a second channel the camera does not have.
        private class VideoAndSoundStream : FrameSourceDevice
        {
            public VideoAndSoundStream(ConnectionParameters conParams, SubStreamParameters subParams)
                : base(conParams, subParams)
            {
            }

            protected override bool OpenStream(CancellationToken token) => true;

            protected override void PlaybackLoop(CancellationToken token)
            {
                RaiseVideoFrame(1, new RawMJPEGFrame(memoryManager.CreateReferencedBytesFrom(Jpeg2, 0, Jpeg2.Length)));
                RaiseVideoFrame(0, new RawMJPEGFrame(memoryManager.CreateReferencedBytesFrom(Jpeg1, 0, Jpeg1.Length)));
                RaiseSoundFrame(0, new Gardalor.Frames.Sound.RawG711UFrame(memoryManager.CreateReferencedBytesFrom(new byte[160], 0, 160)));
                token.WaitHandle.WaitOne();
            }
        }

        [Fact]
        public void MainStreamAndItsSoundShareOneStreamThatStaysUntilTheLastOfThemStops()
        {
            var service = new CameraService(Camera(1), new[] { new SubStreamParameters(StreamTypes.Primary) });
            service.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(VideoAndSoundStream);
            service.SubStreamTypes[ChannelStreamTypes.PrimarySecondary] = typeof(VideoAndSoundStream);
            var frames = new List<NewRawFrameEventArgs>();
            var sound = new ManualResetEventSlim();
            service.NewRawFrame += (sender, e) =>
            {
                lock (frames)
                    frames.Add(e);
                if (e.StreamType == ChannelStreamTypes.PrimarySecondary)
                    sound.Set();
            };
            try
            {
                service.StartStream(ChannelStreamTypes.Primary);
                service.StartStream(ChannelStreamTypes.PrimarySecondary);
                Assert.Same(service.GetStream(ChannelStreamTypes.Primary), service.GetStream(ChannelStreamTypes.PrimarySecondary));
                Assert.True(sound.Wait(10000));

                service.StopStream(ChannelStreamTypes.Primary);
                Assert.False(service.IsStreamActive(ChannelStreamTypes.Primary));
                Assert.True(service.IsStreamActive(ChannelStreamTypes.PrimarySecondary));
            }
            finally
            {
                LiveStreamStop.Await(service.Release, service.GetStream(ChannelStreamTypes.Primary), service.GetStream(ChannelStreamTypes.PrimarySecondary));
            }

            Assert.False(service.IsStreamActive(ChannelStreamTypes.PrimarySecondary));
            lock (frames)
            {
                Assert.Equal(new[] { ChannelStreamTypes.Primary, ChannelStreamTypes.PrimarySecondary }, frames.Select(f => f.StreamType).ToArray());
                Assert.IsType<RawMJPEGFrame>(frames[0].Frame);
                Assert.Equal(Jpeg1.Length, frames[0].Frame.UndecodedRefData.Length);
            }
        }

        // A plug-in's class for the camera's loudspeaker: it serves all the channel's substreams and takes the sound sent.
        private class SpeakerStream : CameraStreamBase
        {
            public readonly List<Gardalor.Frames.Sound.RawSoundFrame> Sent = new List<Gardalor.Frames.Sound.RawSoundFrame>();

            public SpeakerStream(ConnectionParameters conParams, SubStreamParameters[] subParams)
                : base(conParams, subParams)
            {
            }

            protected override bool OpenStream(CancellationToken token) => true;

            protected override void ClearSources()
            {
            }

            protected override void PlaybackLoop(CancellationToken token) => token.WaitHandle.WaitOne();

            protected override void PushSoundFrame(Gardalor.Frames.Sound.RawSoundFrame frame) => Sent.Add(frame);
        }

        [Fact]
        public void SoundSentToTheCameraOpensItsDirectAudioStreamOnceAndReachesIt()
        {
            var service = new CameraService(Camera(2), new[] { new SubStreamParameters(StreamTypes.Primary) });
            service.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(SpeakerStream);
            var first = new Gardalor.Frames.Sound.RawG711UFrame();
            var second = new Gardalor.Frames.Sound.RawG711UFrame();
            try
            {
                service.SendSound(first);
                var speaker = (SpeakerStream)service.GetStream(ChannelStreamTypes.AudioDirect);
                service.SendSound(second);
                Assert.Same(speaker, service.GetStream(ChannelStreamTypes.AudioDirect));
                Assert.Equal(new[] { first, second }, speaker.Sent);
                Assert.Equal(ChannelStreamTypes.AudioDirect, speaker.StreamTypes);
            }
            finally
            {
                LiveStreamStop.Await(service.Release, service.GetStream(ChannelStreamTypes.AudioDirect));
            }
        }

        // A plug-in's loudspeaker stream over the sound queue (SoundQueueStreamBase): it plays one frame at a time.
        private class QueuedSpeakerStream : SoundQueueStreamBase
        {
            public static readonly List<Gardalor.Frames.Sound.RawSoundFrame> Played = new List<Gardalor.Frames.Sound.RawSoundFrame>();
            public static readonly ManualResetEventSlim Playing = new ManualResetEventSlim();
            public static readonly ManualResetEventSlim Speaker = new ManualResetEventSlim();
            public static readonly ManualResetEventSlim SecondPlayed = new ManualResetEventSlim();

            // Serving all the channel's substreams, as the loudspeaker's plug-in classes take them.
            public QueuedSpeakerStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
                : base(conParams, subParams[0])
            {
            }

            protected override bool OpenStream(CancellationToken token) => true;

            protected override void ClearSources()
            {
            }

            protected override void ProcessSoundFrame(Gardalor.Frames.Sound.RawSoundFrame frame)
            {
                lock (Played)
                    Played.Add(frame);
                Playing.Set();
                Speaker.Wait(5000);  // the speaker is busy with this frame
                if (Played.Count == 2)
                    SecondPlayed.Set();
            }
        }

        [Fact]
        public void SoundSentFasterThanTheSpeakerPlaysIsDroppedAtOnceWhenItsQueueOverflows()
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "basicc-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            Gardalor.IpDevices.IpDevicesCommon.SystemStarted = true;
            var camera = new Gardalor.RealTimeFrameProviding.ConnectionParameters(Guid.NewGuid(), "127.0.0.1:80", 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false,
                new Dictionary<int, Gardalor.RealTimeFrameProviding.ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var service = new Gardalor.IpDevices.Registration.CameraService(camera, new[] { new Gardalor.RealTimeFrameProviding.SubStreamParameters(StreamTypes.Primary) });
            service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.AudioDirect] = typeof(QueuedSpeakerStream);
            var frames = Enumerable.Range(0, 5).Select(i => new Gardalor.Frames.Sound.RawG711UFrame()).ToArray();
            try
            {
                service.SendSound(frames[0]);
                Assert.True(QueuedSpeakerStream.Playing.Wait(10000));
                // Two frames wait; the third is one too many: the queue (OutputSoundQueue of 2) is emptied.
                service.SendSound(frames[1]);
                service.SendSound(frames[2]);
                service.SendSound(frames[3]);
                service.SendSound(frames[4]);
                QueuedSpeakerStream.Speaker.Set();
                Assert.True(QueuedSpeakerStream.SecondPlayed.Wait(10000));
                lock (QueuedSpeakerStream.Played)
                    Assert.Equal(new[] { frames[0], frames[4] }, QueuedSpeakerStream.Played);
            }
            finally
            {
                QueuedSpeakerStream.Speaker.Set();
                LiveStreamStop.Await(service.Release, service.GetStream(Gardalor.IpDevices.ChannelStreamTypes.AudioDirect));
            }
        }
    }
}
