/*
 * Opens an RTSP session to the camera and turns what arrives into assembled video frames and
 * motion-region updates. OpenStream resets per-connection state, builds the motion tracker from
 * the stored frame size and connects a client that asks for audio only when sound is on.
 * BeginReceiving then starts reading, and the callbacks split video on frame start codes into the
 * assembler or decode metadata packets into regions for the tracker.
 */
using System;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;
using MideDor.DevCon.Vivotek.Basic.Video.H264;
using System.Threading;
using System.Windows;
using Basic.Utils.Network;
using Basic.Utils.Xml;
using Gardalor.Config;
using Basic.Reflection;
using MideDor.DevCon.Vivotek.Functions;

namespace MideDor.DevCon
{
    public abstract class StreamProviderBase4 : RtpOverHttpStream
    {
        protected double VideoWidth;
        protected double VideoHeight;

        protected MotionRegionTracker RegionDetector;

        /// <summary>
        /// Считывание RTP-потока
        /// </summary>
        protected RtspClient4 StreamClient;

        public StreamProviderBase4(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        { }

        protected override bool OpenStream(CancellationToken ct)
        {
            Console.WriteLine(string.Format("{0}\t{1}:========== Подключение к источнику", DateTime.Now.ToString("yyyy.MM.dd\tHH:mm:ss.ffff"), DateTime.Now.Ticks));

            // Each open clears the assembler and issues fresh stream ids with timestamps back at
            // 0, so fragments from an earlier connection are not mixed into the new one.
            frameAssembler.Reset();

            StreamId = Guid.NewGuid();
            FrameTimestamp = 0;

            MetadataStreamId = Guid.NewGuid();
            MetadataTimestamp = 0;

            // The tracker takes VideoWidth and VideoHeight as they stand at open time;
            // VivotekFrameProvider fills them before calling this method only when camera motion
            // detection is on, otherwise they keep their earlier value, 0 for a new instance.
            RegionDetector = new MotionRegionTracker(OnMotionRegions, OnMotionEnded, VideoWidth, VideoHeight);

            if (conParams.IsSoundOn)
            {
                StreamClient = new RtspClient4(conParams.Login, conParams.Password, MideDor.DevCon.Vivotek.Basic.RTP.Core.RtspStreamType.VideoAndAudio, host, port, Path2, conParams.IsNarrow, VivotekExtensionPacket.FormatCodeB, conParams.IsIpv6Enabled);
            }
            else
            {
                StreamClient = new RtspClient4(conParams.Login, conParams.Password, MideDor.DevCon.Vivotek.Basic.RTP.Core.RtspStreamType.VideoOnly, host, port, Path2, conParams.IsNarrow, VivotekExtensionPacket.FormatCodeB, conParams.IsIpv6Enabled);
            }

            return StreamClient.Connect();
        }

        protected override void BeginReceiving(CancellationToken a_cancel)
        {
            // With camera motion detection on, the third callback receives the metadata packets;
            // otherwise only the video and audio callbacks are given.
            if (conParams.IsCamMDEnabled)
                StreamClient.StartStreaming(OnVideoData, OnAudioData, OnMetadata, a_cancel);
            else
                StreamClient.StartReceiving(OnVideoData, OnAudioData, a_cancel);
        }

        protected override void CloseStream()
        {
            try
            {
                if (StreamClient != null)
                {
                    StreamClient.Stop();
                    StreamClient = null;
                }
            }
            catch (Exception)
            {
                // The field is cleared even when Stop throws, so a later CloseStream does not call
                // Stop on the same client again.
                StreamClient = null;
                throw;
            }
        }

        protected override void OnVideoData(byte[] a_frame, bool a_is_last)
        {
            if (a_frame == null || a_frame.Length == 0)
                return;

            var _parts = FrameAssembler6.SplitOnSequence(a_frame, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.Vivotek));
            if (_parts.Count > 0)
            {
                // All parts but the last go in with the last flag false: for parts p0, p1, p2 only
                // p2 carries a_is_last. An empty split adds nothing.
                for (int _i = 0; _i < _parts.Count - 1; _i++)
                {
                    frameAssembler.AddFragment(_parts[_i], 0, _parts[_i].Length, false, StreamId, ref FrameTimestamp);
                }
                frameAssembler.AddFragment(_parts[_parts.Count - 1], 0, _parts[_parts.Count - 1].Length, a_is_last, StreamId, ref FrameTimestamp);
            }
        }

        void OnMetadata(byte[] a_frame, bool a_is_last)
        {
            if (a_frame == null || a_frame.Length == 0)
                return;

            // The whole buffer is parsed as one extension packet, and only the motion regions in
            // its header are used.
            var _packet = new VivotekExtensionPacket(a_frame, 0, a_frame.Length);
            UpdateMotionRegions(_packet.Header.MotionInfo.Regions);
        }

        void UpdateMotionRegions(List<MotionRegion5> a_metadata)
        {
            // A null or empty region list never reaches the tracker.
            if (a_metadata == null || a_metadata.Count == 0)
                return;

            RegionDetector.UpdateRegions(a_metadata);
        }
    }

}
