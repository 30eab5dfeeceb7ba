/*
 * Opens an RTSP session for a camera and then feeds the video, audio and optional motion data it
 * receives into the provider base. OpenStream resets the frame parser and splitter, issues new
 * stream ids with zeroed timestamps, builds a fresh motion tracker, creates Session4 and connects
 * it. It must run before PlaybackLoop, which uses Session4. When camera motion detection is
 * enabled, motion packets are parsed and their regions go to the tracker, which reports back
 * through the base's motion-detected and no-motion handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;
// Its out base SimpleStreamProvider (an MPEG-4 RTSP source: a client's video split at MPEG-4 start codes into the
// frame parser, AAC/PCMU/G.726/AMR sound) is the built AudioVideoRtspSourceBase's work line for line:
// Connect/StartStreaming/Disconnect = OpenStream/PlaybackLoop/ClearSources, OnSoundData = OnAudioData, Port = port;
// StreamRuntime.Initialize() = FrameParser.Reset() (the first step of its own base's connect, Mpeg4RtspSourceBase's);
// OnMotionRegions/OnMotionCleared = OnMotionDetected/OnNoMotionDetected; the header's MotionInfo = its region set Regions.
using SimpleStreamProvider = AudioVideoRtspSourceBase;
using RtspReceiver3 = MideDor.DevCon.RtspReceiver3;

public abstract class RtspFrameProviderBase3 : SimpleStreamProvider
    {
        /// <summary>
        /// Copied into the tracker when OpenStream runs; values changed later reach only the
        /// tracker built at the next open.
        /// </summary>
        protected double ScaleX;
        protected double ScaleY;
        protected MotionRegionTracker MotionOverlay;
        protected RtspReceiver3 Session4;

        protected RtspFrameProviderBase3(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        { }

        protected override bool OpenStream(CancellationToken token)
        {
            FrameParser.Reset();
            StreamId = Guid.NewGuid();
            FrameTimestamp = 0L;
            MetadataStreamId = Guid.NewGuid();
            MetadataTimestamp = 0L;
            // A new tracker on every open, so no region state carries over between sessions.
            MotionOverlay = new MotionRegionTracker(new Action<System.Windows.Rect[]>(base.OnMotionDetected), new Action(base.OnNoMotionDetected), ScaleX, ScaleY);
            Splitter.Reset();

            // The stream type is the only difference: it includes audio only when sound is on.
            if (conParams.IsSoundOn)
            {
                Session4 = new RtspReceiver3(conParams.Login, conParams.Password, RtspStreamType.VideoAndAudio, host, port, Path2, conParams.IsNarrow, VivotekExtensionPacket.FormatCodeA, conParams.IsIpv6Enabled);
            }
            else
            {
                Session4 = new RtspReceiver3(conParams.Login, conParams.Password, RtspStreamType.VideoOnly, host, port, Path2, conParams.IsNarrow, VivotekExtensionPacket.FormatCodeA, conParams.IsIpv6Enabled);
            }
            return Session4.Connect();
        }

        protected override void PlaybackLoop(CancellationToken token)
        {
            if (conParams.IsCamMDEnabled)
            {
                // The motion path uses StartStreaming with a third callback; otherwise
                // StartReceiving delivers only video and audio.
                Session4.StartStreaming(new Action<byte[], bool>(OnVideoData), new Action<byte[], bool>(OnAudioData), new Action<byte[], bool>(OnMotionData), token);
                return;
            }
            Session4.StartReceiving(new Action<byte[], bool>(OnVideoData), new Action<byte[], bool>(OnAudioData), token);
        }

        protected override void ClearSources()
        {
            try
            {
                // Session4 is cleared whether Stop succeeds or throws, and any exception is
                // rethrown to the caller.
                if (Session4 != null)
                {
                    Session4.Stop();
                    Session4 = null;
                }
            }
            catch (Exception)
            {
                Session4 = null;
                throw;
            }
        }

        private void OnMotionData(byte[] data, bool isKey)
        {
            // Null or empty motion data is ignored before parsing.
            if (data == null || data.Length == 0)
            {
                return;
            }
            var packet = new VivotekExtensionPacket(data, 0, data.Length);
            UpdateMotionRegions(packet.Header.Regions.Regions);
        }

        private void UpdateMotionRegions(List<MotionRegion5> regions)
        {
            // A null or empty region list leaves the tracker untouched, so it gets no empty update
            // from here.
            if (regions == null || regions.Count == 0)
            {
                return;
            }
            MotionOverlay.UpdateRegions(regions);
        }
    }
