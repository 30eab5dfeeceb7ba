/*
 * Base for MJPEG streams read through an ApexisStreamClient. OpenStream starts new video and audio
 * sessions and connects a client that carries audio only when sound is on. PlaybackLoop hands the
 * client callbacks that turn received buffers into frames, and ClearSources closes the client.
 * Video buffers become MJPEG frames and audio buffers become G.726 frames, each stamped and pushed
 * to the dispatcher.
 */
using System;
using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using StreamHelpers;

namespace CameraStreaming
{
    public abstract class MjpegStreamBase2 : FrameDispatcher
    {
        protected ApexisStreamClient streamClient = null;

        public MjpegStreamBase2(ConnectionParameters ConnectionParameters, SubStreamParameters SubStreamParameters)
            : base(ConnectionParameters, SubStreamParameters)
        {
        }

        protected override bool OpenStream(CancellationToken CloseConnectionSignal)
        {
            // Fresh session ids and zeroed counters on every open mark the frames after a
            // reconnect as a new sequence.
            VideoSessionId = Guid.NewGuid();
            VideoFrameIndex = 0;
            AudioSessionId = Guid.NewGuid();
            AudioFrameIndex = 0;

            if (DeviceSettings.IsSoundOn)
            {
                streamClient = new ApexisStreamClient(HostAddress, UserName, UserPassword,
                    DeviceSettings.IsNarrow,
                    MideDor.DevCon.Apexis.Video.ApStreamType.VideoAndAudio, DeviceSettings.Id, DeviceSettings.IsIpv6Enabled);
            }
            else
            {
                streamClient = new ApexisStreamClient(HostAddress, UserName, UserPassword,
                    DeviceSettings.IsNarrow,
                    MideDor.DevCon.Apexis.Video.ApStreamType.VideoOnly, DeviceSettings.Id, DeviceSettings.IsIpv6Enabled);
            }

            // The connect result becomes the open result, so a failed connect makes OpenStream
            // report failure.
            return streamClient.Connect();
        }

        protected override void ClearSources()
        {
            try
            {
                if (streamClient != null)
                {
                    streamClient.Close();
                    streamClient = null;
                }
            }
            catch (Exception)
            {
                // The field is cleared even when Close throws, so a later cleanup does not close
                // the same client again; the exception is then rethrown.
                streamClient = null;
                throw;
            }
        }

        protected override void PlaybackLoop(CancellationToken CloseConnectionSignal)
        {
            // PlaybackLoop returns when the client's receive loop returns; the close signal is
            // passed to that loop.
            streamClient.ReceiveLoop(OnVideoData, OnAudioData, CloseConnectionSignal);
        }

        private void OnVideoData(Byte[] Buffer)
        {
            if (Buffer == null || Buffer.Length <= 0) return;

            // Only buffers starting with the JPEG start-of-image marker FF D8 become frames; any
            // other buffer is dropped without notice.
            if (Buffer[0] == 0xFF && Buffer[1] == 0xD8)
            {
                RawMJPEGFrame Frame = new RawMJPEGFrame();
                StampFrame(Frame);
                Frame.UndecodedRefData = ReferenceDataBuilder.FromBuffer(Buffer);
                PushVideoFrame(Frame);
            }
        }

        private void OnAudioData(Byte[] Buffer)
        {
            if (Buffer == null || Buffer.Length <= 0) return;

            Gardalor.Frames.Sound.RawSoundFrame Frame = null;
            Frame = new Gardalor.Frames.Sound.RawG726Frame(ReferenceDataBuilder.FromBuffer(Buffer), 16000, GBitOrder.MostSignificantBitFirst, 8000);
            StampFrame(Frame);
            PushAudioFrame(Frame);
        }
    }
}
