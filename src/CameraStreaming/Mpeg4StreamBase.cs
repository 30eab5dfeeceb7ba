/*
 * Feeds an MPEG-4 frame parser into a frame dispatcher. Each time the stream opens, it resets the
 * parser and starts new stream and metadata ids with timestamps back at zero. Every parsed frame
 * goes first to the static dispatcher call, then into this instance.
 */
using Gardalor.Frames.CtrlReq;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Threading;
using StreamHelpers;

namespace CameraStreaming
{
    public abstract class Mpeg4StreamBase : FrameDispatcher
    {
        protected Mpeg4FrameParser5 frameParser = new Mpeg4FrameParser5();

        public Mpeg4StreamBase(ConnectionParameters connectionSettings, SubStreamParameters newSettings)
            : base(connectionSettings, newSettings)
        {
            frameParser.FrameReceived = OnMpeg4FrameReceived;
        }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            frameParser.Reset();

            // A new id is made on every open, so frames after a reconnect carry different ids from
            // the frames sent before it.
            StreamId = Guid.NewGuid();
            FrameTimestamp = 0;
            MetadataStreamId = Guid.NewGuid();
            MetadataTimestamp = 0;

            return true;
        }

        protected void OnMpeg4FrameReceived(RawMPEG4Frame f)
        {
            FrameDispatcher.PublishRawFrame(f);

            base.PushFrame(f);
        }
    }
}
