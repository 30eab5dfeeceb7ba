/*
 * Streams video and audio from a device through a SoundVideoReader opened on Host and Port, which
 * derived classes set before calling OpenStream. OpenStream picks a video-only or video-and-audio
 * request from the sound setting and connects. PlaybackLoop then hands the reader two callbacks
 * and the token. Video buffers are split into NAL units and fed to the frame builder, while audio
 * bytes go through a fixed-size block buffer and leave as RawG711UFrame objects. ClearSources
 * disconnects and drops the reader.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.SimpleIP.Models.Simpleip.Video;

namespace CameraStreaming
{
    public abstract class AudioVideoStreamBase : CameraStreamBase2
    {
        protected SoundVideoReader streamReader;
        /// <summary>
        /// Built once per stream object with the block size from RawG711UFrame.Granularity(); every
        /// audio callback pushes into this same instance.
        /// </summary>
        protected FixedBlockBuffer audioDecoder = new FixedBlockBuffer(RawG711UFrame.Granularity());

        public AudioVideoStreamBase(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters)
            : base(connectionParameters, subStreamParameters)
        {
        }

        protected override bool OpenStream(System.Threading.CancellationToken token)
        {
            base.OpenStream(token);

            // Only this flag decides whether the device is asked for audio; every other reader
            // argument is the same in both branches.
            if (DeviceSettings.IsSoundOn)
            {
                streamReader = new SoundVideoReader(Credentials, Host, Port, DeviceSettings.IsNarrow, Simpleip_SPC600SStreamType.VideoAndAudio, Logger, DeviceSettings.IsIpv6Enabled);
            }
            else
            {
                streamReader = new SoundVideoReader(Credentials, Host, Port, DeviceSettings.IsNarrow, Simpleip_SPC600SStreamType.VideoOnly, Logger, DeviceSettings.IsIpv6Enabled);
            }

            // The returned value comes from Connect alone.
            return streamReader.Connect();
        }

        protected override void ClearSources()
        {
            try
            {
                if (streamReader != null)
                {
                    // Cleared after Disconnect so a second ClearSources call skips the reader.
                    streamReader.Disconnect();
                    streamReader = null;
                }
            }
            catch (System.Exception)
            {
                // If Disconnect throws, the reference is still dropped before rethrowing, so the
                // failed reader is not reused and the caller still sees the error.
                streamReader = null;
                throw;
            }
        }

        protected override void PlaybackLoop(CancellationToken token)
        {
            // Needs a prior successful OpenStream, because after ClearSources streamReader is
            // null; the null argument leaves the third callback unset.
            streamReader.StartReceiving(OnVideoData, OnAudioData, null, token);
        }

        private void OnVideoData(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }

            // Units are delimited by the four-byte Annex B start code 00 00 00 01.
            byte[] startCode = new byte[] { 0x00, 0x00, 0x00, 0x01 };
            List<byte[]> nalUnits = NalUnitSplitter.Split(data, startCode);

            if (nalUnits.Count > 0)
            {
                // All units but the last are appended with false and the last with true, so the
                // builder learns which unit ends this buffer; three units get false, false, true,
                // and a single unit is passed once with true.
                for (int index = 0; index < nalUnits.Count - 1; index++)
                {
                    VideoFrameBuilder.AppendNalUnit(nalUnits[index], 0, nalUnits[index].Length, false, FrameReadyHandler, ref FrameSequence);
                }

                VideoFrameBuilder.AppendNalUnit(nalUnits[nalUnits.Count - 1], 0, nalUnits[nalUnits.Count - 1].Length, true, FrameReadyHandler, ref FrameSequence);
            }
        }

        private void OnAudioData(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }

            RawSoundFrame frame = null;
            // A null result means there is no block to emit for this chunk, so nothing is pushed.
            byte[] decoded = audioDecoder.Push(data);
            if (decoded == null)
            {
                return;
            }

            frame = new RawG711UFrame(ReferenceDataBuilder.ToSoundData(decoded));

            if (frame != null)
            {
                // Stamped before PushFrame so the frame carries its stamp when it leaves this
                // class.
                StreamHelpers.FrameDispatcher.StampFrame(frame);
                PushFrame(frame);
            }
        }
    }
}
