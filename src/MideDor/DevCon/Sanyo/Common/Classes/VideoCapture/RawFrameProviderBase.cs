/*
 * Turns H.264 payloads into video frames for the base provider. Connect resets the shared
 * depacketizer and starts a new stream and channel identity with counters at zero. Each frame the
 * depacketizer assembles comes back through OnH264Frame, which prepares it and pushes it
 * downstream.
 */
using System;
using MideDor.DevCon.Sanyo.Basic.RTP.Core;

using Gardalor.Frames;
using Gardalor.Utility;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;


namespace MideDor.DevCon.Sanyo.Common.Classes.VideoCapture
{
    public abstract class RawFrameProviderBase : FrameProviderBase2
    {
        protected FrameDepacketizer2 depacketizer = new FrameDepacketizer2();

        public RawFrameProviderBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
        {

            // Wired once here, so every frame assembled by any later Process call, including calls
            // from subclasses, reaches OnH264Frame.
            depacketizer.FrameReady = OnH264Frame;
        }

        protected override Boolean Connect()
        {
            // The reset must come before the new StreamId, so partial data from an earlier session
            // is not joined to the new stream.
            depacketizer.Reset();

            StreamId = Guid.NewGuid();
            FrameIndex = 0;
            ChannelId = Guid.NewGuid();
            ChannelSequence = 0;
            return true;
        }

        protected void OnH264Frame(RawH264Frame frame)
        {
            FrameProviderBase2.PrepareFrame(frame);

            PushVideoFrame(frame);
        }
    }
}
