/*
 * Drives a camera stream through a SimpleIpSubStream. OpenStream gives the stream fresh ids and
 * zero timestamps, then connects a substream that carries video only or video and audio.
 * PlaybackLoop hands the substream two callbacks, and ClearSources closes it. Video chunks become
 * MJPEG frames pushed as primary frames, while audio bytes go through a fixed-block buffer and
 * become G.711 frames pushed as secondary frames. host and port must be set before OpenStream
 * runs, because the substream is built from them.
 */
using System;
using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.SimpleIP.Models.Simpleip.Video;
using Gardalor.Frames.Video;
using MideDor.MJPEG;

namespace MideDor
{
    public abstract class SimpleIpCameraStreamBase : FrameProviderBase3
    {
        /// <summary>
        /// Created in OpenStream and set to null by ClearSources; PlaybackLoop needs it to be open.
        /// </summary>
        protected SimpleIpSubStream subStream;

        /// <summary>
        /// Sized to the G.711 frame granularity and shared by every audio callback of this
        /// instance.
        /// </summary>
        protected FixedBlockBuffer audioDecoder =
            new FixedBlockBuffer(RawG711UFrame.Granularity());
        public SimpleIpCameraStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        /// <summary>
        /// New GUIDs and zeroed timestamps mark each open as a new stream; the result is whatever
        /// Connect returns.
        /// </summary>
        protected override bool OpenStream(CancellationToken b)
        {
            StreamId = Guid.NewGuid();
            FrameTimestamp = 0L;
            MetadataStreamId = Guid.NewGuid();
            MetadataTimestamp = 0L;
            if (conParams.IsSoundOn)
            {
                subStream = new SimpleIpSubStream(
                    Credentials2,
                    host, 
                    port, 
                    conParams.IsNarrow,
                    Simpleip_SPC600SStreamType.VideoAndAudio, 
                    conParams.IsIpv6Enabled);
            }
            else
            {
                subStream = new SimpleIpSubStream(
                    Credentials2, 
                    host, 
                    port, 
                    conParams.IsNarrow,
                    Simpleip_SPC600SStreamType.VideoOnly, 
                    conParams.IsIpv6Enabled);
            }
            

            return subStream.Connect();
        }

        protected override void ClearSources()
        {
            // If Close throws, the field is still cleared before the exception is rethrown, so a
            // later call does not close the same substream again.
            try
            {
                if (subStream != null)
                {
                    subStream.Close();
                    subStream = null;
                }
            }
            catch (Exception)
            {
                subStream = null;
                throw;
            }
        }

        protected override void PlaybackLoop(CancellationToken b)
        {
            // The third callback is passed as null, so only video and audio are delivered; the
            // token is handed on for cancellation.
            subStream.Run(
                new Action<Byte[]>(this.OnVideoData),
                new Action<byte[]>(this.OnAudioData),
                null,
                b);
        }


        // Receive and dispatch video frames
        private void OnVideoData(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return;
            }

            // Only chunks that start with the JPEG start marker FF D8 become frames; anything else
            // is dropped. A chunk shorter than two bytes cannot hold the marker and is dropped too.
            if ((bytes.Length >= 2) && (bytes[0] == 0xff) && (bytes[1] == 0xd8))
            {
                RawMJPEGFrame rawMJPEGFrame = new RawMJPEGFrame();

                PublishRawFrame(rawMJPEGFrame);
                rawMJPEGFrame.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom(bytes);

                PushFrame(rawMJPEGFrame);
            }
        }

        private void OnAudioData(byte[] b)
        {
            if ((b != null) && (b.Length != 0))
            {
                RawSoundFrame rawSoundFrame = null;
                // A null result yields no frame for this chunk.
                byte[] buffer = audioDecoder.Push(b);

                if (buffer == null)
                {
                    return;
                }
                // Each non-null block from the buffer becomes one G.711 frame, which is published
                // and then pushed as a secondary frame.
                rawSoundFrame = new RawG711UFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(buffer));
                if (rawSoundFrame is not null)
                {
                    PublishRawFrame(rawSoundFrame);
                    PushSecondaryFrame(rawSoundFrame);
                }
            }
        }
        
    }
}
