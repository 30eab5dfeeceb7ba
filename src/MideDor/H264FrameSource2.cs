/*
 * Base for H.264 sources: owns an H264RtpDepacketizer whose completed frames go to
 * OnH264FrameReceived, set up in the constructor. That handler publishes each frame and pushes it
 * to the base provider. OpenStream clears the depacketizer and starts fresh stream ids and
 * timestamps.
 */
using System;
using System.Threading;


using Newtonsoft.Json;

using MideDor.DevCon.Acumen.Basic.RTP.Core;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Gardalor.Frames.MetaData;
using Gardalor.Frames.Events;
using Gardalor.Config;

namespace MideDor
{
    public abstract class H264FrameSource2 : FrameProviderBase3
    {
        protected H264RtpDepacketizer Assembler = new H264RtpDepacketizer();
        public H264FrameSource2(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            Assembler.FrameReceived = OnH264FrameReceived;
        }
        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            // Resetting first discards any partial frame from a previous connection, and
            // OpenStream always reports success.
            Assembler.Reset();
            StreamId = Guid.NewGuid();
            FrameTimestamp = 0;
            MetadataStreamId = Guid.NewGuid();
            MetadataTimestamp = 0;
            return true;
        }
        protected void OnH264FrameReceived(RawH264Frame frame)
        {
            FrameProviderBase3.PublishRawFrame(frame);
            base.PushFrame(frame);
        }
    }
}
