/*
 * Wires a ConnectionEventKind sink, built over memoryPool, into the frame provider. Its FrameReady
 * callback hands each RawMJPEGFrame to OnJpegFrame, which initialises and delivers it.
 * OpenConnection starts new stream and channel identities with both counters at zero. Unlike the
 * H.264 and MPEG-4 bases, it does not reset its sink.
 */
using System;
using Gardalor.Frames.Audio;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;

namespace MideDor.DevCon.Aviosys.Basic.Parser
{
    public abstract class JpegFrameSubStreamBase : FrameProviderBase2
    {
        protected ConnectionEventKind jpegSink;

        public JpegFrameSubStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            jpegSink = new ConnectionEventKind(memoryPool);

            jpegSink.FrameReady =
                new ConnectionEventKind.JpegFrameHandler(OnJpegFrame);
        }

        protected override bool OpenConnection()
        {
            StreamId = Guid.NewGuid();
            FrameIndex = 0;
            ChannelId = Guid.NewGuid();
            ChannelSequence = 0;
            return true;
        }

        protected void OnJpegFrame(RawMJPEGFrame b)
        {
            InitFrame(b);
            DeliverFrame(b);
        }
    }
}
