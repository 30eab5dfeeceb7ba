/*
 * Receives video and sound from a camera over an RtpSession and turns the packets into published
 * frames. OpenStream connects the session. PlaybackLoop then builds one frame channel per video
 * stream plus a sound channel, and primes each video channel with a prepared header chunk carrying
 * that stream's channel index and layer. After that it hands DispatchVideoPacket and
 * SendAudioPacket to the session's receive loop. Finished frames come back through channel events
 * and are published under separate stream type values for main video, second video and sound, and
 * ClearSources closes the session.
 */
using System;
using System.IO;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Classes;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Basic;
using Basic.Device;
using Basic.IO;
using Basic.Device.Extentions;
using Basic.Device.Alarm;
using Basic.Deprecated;
using Basic.Configuration;
using Basic.Device.PTZ.PresetsStorage;
using ZALRAREX = MideDor.DevCon.ZalraRex.Basic;

namespace CameraStreaming
{
    public class RtpFrameReceiver : LegacyHttpCameraStream, StreamHelpers.IRtpStreamReceiver
    {
        private StreamHelpers.FrameChannel mainChannel;
        private StreamHelpers.FrameChannel secondChannel;
        private StreamHelpers.SoundChannel soundChannel;
        /// <summary>
        /// Set from the number of stream parameter sets. With only one set, packets typed as the
        /// second stream are dropped and each sound frame is published once.
        /// </summary>
        private readonly bool hasSecondStream;
        private RtpSession rtpSession;
        private readonly StreamHelpers.AlarmTriggerSink bufferPool = new StreamHelpers.ChunkPool();
        private readonly StreamHelpers.SoundFormatBase soundFormat = new StreamHelpers.AudioFormat(32000, (Gardalor.Frames.Sound.GBitOrder)0, 8000);
        /// <summary>
        /// Header template that PlaybackLoop copies. WriteLayerHeader overwrites four bytes of the
        /// copy, at offsets 23 to 26, which fit inside its 28 bytes.
        /// </summary>
        private readonly byte[] mpeg4Header = new byte[]
        {
            0,
            0,
            1,
            176,
            1,
            0,
            0,
            1,
            181,
            137,
            19,
            0,
            0,
            1,
            1,
            0,
            0,
            1,
            32,
            0,
            132,
            64,
            7,
            169,
            64,
            34,
            208,
            162
        };

        public RtpFrameReceiver(ConnectionParameters pConnectionParameters, SubStreamParameters[] pStreamParameters) : base(pConnectionParameters, pStreamParameters)
        {
            hasSecondStream = (pStreamParameters.Length > 1);
        }
        protected override bool OpenStream(CancellationToken token)
        {
            SetDefaultPort(80);
            rtpSession = new RtpSession(Host, DeviceSettings.ExternalNetworkPortStorage.GetPort(9000).PortValue, DeviceSettings.ExternalNetworkPortStorage.GetPort(9001).PortValue, DeviceSettings.IsIpv6Enabled);
            // The session's Connect result becomes OpenStream's result, so a false return reports
            // a failed connect.
            return rtpSession.Connect();
        }
        protected override void ClearSources()
        {
            if (rtpSession != null)
            {
                rtpSession.Close();
                rtpSession = null;
            }
        }
        protected override void PlaybackLoop(CancellationToken token)
        {
            // The channels are created here, not in the constructor, so no packet may be
            // dispatched before PlaybackLoop has run this far.
            mainChannel = new StreamHelpers.FrameChannel(BufferConverter);
            mainChannel.FrameReceived += OnMainFrame;
            if (hasSecondStream)
            {
                secondChannel = new StreamHelpers.FrameChannel(BufferConverter);
                secondChannel.FrameReceived += OnSecondFrame;
            }
            soundChannel = new StreamHelpers.SoundChannel(BufferConverter);
            soundChannel.SoundFrameReceived += OnSoundFrame;
            // Cloning keeps the field unchanged across playback runs. The same copy is rewritten
            // for the second stream after the first chunk has been dispatched.
            byte[] array = (byte[])mpeg4Header.Clone();
            WriteLayerHeader(array, rtpSession.GetMainChannelIndex(), rtpSession.GetMainLayer());
            DispatchVideoPacket(new Basic.Data.ByteDataChunk(array), (Gardalor.StreamTypes)0);
            if (hasSecondStream)
            {
                WriteLayerHeader(array, rtpSession.GetSecondChannelIndex(), rtpSession.GetSecondLayer());
                DispatchVideoPacket(new Basic.Data.ByteDataChunk(array), (Gardalor.StreamTypes)1);
            }
            rtpSession.ReceivePackets(DispatchVideoPacket, SendAudioPacket, DeviceSettings.IsSoundOn, token);
        }

        protected void SendAudioPacket(Basic.Data.ByteDataChunk pRtpPacket)
        {
            // Null or empty packets are ignored before they reach the sound channel.
            if (pRtpPacket == null || pRtpPacket.Length == 0)
            {
                return;
            }
            soundChannel.AddPacket(pRtpPacket, soundFormat);
        }
        private void DispatchVideoPacket(Basic.Data.ByteDataChunk pPacket, Gardalor.StreamTypes pType)
        {
            if (pPacket == null || pPacket.Length == 0)
            {
                return;
            }

            // Stream type 0 goes to the main channel, and type 1 goes to the second channel only
            // when one exists; any other value is dropped.
            if ((int)pType == 0)
            {
                mainChannel.AddPacket(pPacket, true, bufferPool);
            }
            else
            {
                if (hasSecondStream && (int)pType == 1)
                {
                    secondChannel.AddPacket(pPacket, true, bufferPool);
                }
            }
        }
        private void WriteLayerHeader(byte[] pRTP2F, int pChannelIndex, int pLayer)
        {
            // Combines pLayer, bit 13 (8192), pChannelIndex shifted left by 14 and a fixed high
            // constant into one 32-bit word. For example, channel 1 and layer 2 give 2 | 8192 |
            // 16384 = 24578 in the low bits before the constant is added. A pLayer of 8192 or more
            // would overlap the fields above it.
            byte[] array = BitConverter.GetBytes((uint)((pLayer | 8192) | (pChannelIndex << 14) | -1476395008));
            // The two swaps reverse the four bytes, so on a little-endian host the most
            // significant byte is written first.
            byte b = array[0];
            array[0] = array[3];
            array[3] = b;
            b = array[1];
            array[1] = array[2];
            array[2] = b;
            for (int i = 0; i < array.Length; i++)
            {
                pRTP2F[23 + i] = array[i];
            }
        }
        public DeviceEvents.IStreamReader CreateReader()
        {
            // The reader gets a delegate rather than the stream itself, so rtpSession is read only
            // when the reader asks for it and must still be open at that moment.
            return new RtpStreamReader(GetSessionStream);
        }
        private void OnMainFrame(Gardalor.Frames.Video.RawVideoFrame pFrame)
        {
            PublishVideoFrame((Gardalor.IpDevices.ChannelStreamTypes)1, pFrame);
        }

        private void OnSecondFrame(Gardalor.Frames.Video.RawVideoFrame pFrame)
        {
            PublishVideoFrame((Gardalor.IpDevices.ChannelStreamTypes)2, pFrame);
        }

        /// <summary>
        /// With a second stream, each sound frame is published twice, under type 4 and type 8.
        /// </summary>
        private void OnSoundFrame(Gardalor.Frames.Sound.RawSoundFrame pFrame)
        {
            PublishSoundFrame((Gardalor.IpDevices.ChannelStreamTypes)4, pFrame);
            if (hasSecondStream)
            {
                PublishSoundFrame((Gardalor.IpDevices.ChannelStreamTypes)8, pFrame);
            }
        }

        private Stream GetSessionStream()
        {
            return rtpSession.GetStream();
        }
    }
}
