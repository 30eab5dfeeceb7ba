/*
 * Wires an Mpeg4FrameAssembler into the frame provider. Its FrameReady callback hands each
 * finished RawMPEG4Frame to OnMpeg4Frame, which initialises and delivers it. OpenConnection clears
 * the assembler's state and starts new stream and channel identities with both counters at zero.
 */
using System;
using Gardalor.Frames.Audio;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;

namespace MideDor.DevCon.Aviosys.Basic.Parser
{
    public abstract class Mpeg4FrameSubStreamBase : FrameProviderBase2
    {
        protected Mpeg4FrameAssembler mpeg4Sink = new Mpeg4FrameAssembler();

        public Mpeg4FrameSubStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            mpeg4Sink.FrameReady =
                new Mpeg4FrameAssembler.Mpeg4FrameHandler(OnMpeg4Frame);
        }

        protected override bool OpenConnection()
        {
            mpeg4Sink.ResetState();
            StreamId = Guid.NewGuid();
            FrameIndex = 0;
            ChannelId = Guid.NewGuid();
            ChannelSequence = 0;
            return true;
        }

        protected void OnMpeg4Frame(RawMPEG4Frame b)
        {
            InitFrame(b);
            DeliverFrame(b);
        }
    }
}
