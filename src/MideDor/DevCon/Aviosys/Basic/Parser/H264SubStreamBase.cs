/*
 * Wires an H264Sink into the frame provider. The sink's FrameReady callback hands each completed
 * RawH264Frame to OnH264Frame, which initialises and delivers it. OpenConnection clears the sink's
 * state and starts a new stream and channel identity with both counters at zero.
 */
using System;
using Gardalor.Frames.Audio;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;

namespace MideDor.DevCon.Aviosys.Basic.Parser
{
    public abstract class H264SubStreamBase : FrameProviderBase2
    {
        protected H264Sink h264Sink = new H264Sink();

        public H264SubStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            h264Sink.FrameReady =
                new H264Sink.H264FrameHandler(OnH264Frame);
        }

        protected void OnH264Frame(RawH264Frame b)
        {
            InitFrame(b);
            DeliverFrame(b);
        }
        

        protected override bool OpenConnection()
        {
            h264Sink.ResetState();
            StreamId = Guid.NewGuid();
            FrameIndex = 0;
            ChannelId = Guid.NewGuid();
            ChannelSequence = 0;
            return true;
        }
    }
}
