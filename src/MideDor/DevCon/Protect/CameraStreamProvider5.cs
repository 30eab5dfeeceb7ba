/*
 * Base class for stream providers that read video and audio from a StreamReader2 and pass them on
 * as frames. Connect runs the base connect and then returns the result of Source.Open. ReadStreams
 * hands the two callbacks to Source.Read. Video chunks are split at the MPEG-1 frame start codes
 * and fed to FrameAssembler, while audio chunks go through a FixedBlockBuffer and are both
 * published and handled as G.711 A-law frames. Source is not assigned here, so a derived class has
 * to set it before Connect runs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor;
using Gardalor.Frames;
using Basic;
using Basic.Device.CameraService;
using Basic.Server.BackupServices;
using Basic.Server.Devices.IpDevices;
using Basic.Server.Devices.MainServices;
using Basic.Utils.Common;
using Gardalor.Config;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;
using Basic.Channel.Media;
using Basic.Protocols.RtspRtp;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.RTPStream;
using Gardalor.Frames.Video;
using Gardalor.Frames.Compressed;
using Gardalor.Frames.Sound;

namespace MideDor.DevCon.Protect
{
    public abstract class CameraStreamProvider5 : RtpFrameProviderBase2
    {
        protected StreamReader2 Source;
        /// <summary>
        /// The buffer is sized by the G.711 u-law frame granularity, and whatever Push returns is
        /// wrapped as an A-law frame in OnAudioData.
        /// </summary>
        protected FixedBlockBuffer AudioCodec = new FixedBlockBuffer(Gardalor.Frames.Sound.RawG711UFrame.Granularity());

        public CameraStreamProvider5(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams) { }
        protected override bool Connect(CancellationToken b)
        {
            base.Connect(b);
    return Source.Open();
  }

  /// <summary>
  /// Source is cleared even when Close throws, so a later release does not try to close it again,
  /// and the exception still reaches the caller.
  /// </summary>
  protected override void ReleaseSource()
        {
            try
            {
                if (Source != null)
                {
                    Source.Close();
                    Source = null;
                }
            }
            catch (Exception)
            {
                Source = null;
                throw;
            }
        }

        protected override void ReadStreams(CancellationToken b)
        {
            // The cancellation token is passed straight through, and the video and audio callbacks
            // below receive the chunks that Source delivers.
            Source.Read(OnVideoData, OnAudioData, b);
        }

        protected virtual void OnVideoData(byte[] b)
        {
            // A null or empty chunk counts as the end of the data stream and raises
            // SubStreamException instead of adding an empty fragment.
            if (b == null || b.Length == 0)
            {
                throw new SubStreamException("Ошибка при обработке видео: достигнут конец потока данных");
            }

            List<byte[]> list = RtpPacketBuffer
                .SplitFrames(b, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.Mpeg1));
            if (list.Count > 0)
            {
                // Every piece except the last is added with the completion flag false, and the
                // last is added with true, so three pieces give false, false, true.
                for (int i = 0; i < list.Count - 1; i++)
                {
                    FrameAssembler.AddFragment(
                        list[i], 0, list[i].Length, false, StreamId, ref FrameTimestamp);
                }

                FrameAssembler.
                    AddFragment(
                        list[list.Count - 1],
                        0,
                        list[list.Count - 1].Length,
                        true,
                        StreamId,
                        ref FrameTimestamp);
            }
        }

        protected virtual void OnAudioData(byte[] b)
        {
            if (b == null || b.Length == 0)
            {
                throw new SubStreamException("Ошибка при обработке аудио: достигнут конец потока данных");
            }

            // Each chunk is pushed through the buffer first, then published raw and also passed to
            // the base frame handling.
            byte[] bytesConvertedG711UTOA = AudioCodec.Push(b);
            RawSoundFrame frame = new RawG711AFrame(ReferencedBytesFactory.CreateReferencedBytesFrom(bytesConvertedG711UTOA));

            FrameProviderBase3.PublishRawFrame(frame);
            base.HandleFrame(frame);
        }
    }
}
