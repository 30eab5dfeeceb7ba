/*
 * Base for MJPEG sources: builds an MjpegFrameAssembler on the shared memoryManager, and its
 * completed frames are stamped and then pushed through OnMjpegFrameReceived. OpenStream gives a
 * new session and stream id and zeroes the tick counters.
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
    public abstract class MjpegFrameSource : LegacyFrameProvider
    {
        protected MjpegFrameAssembler VideoBuffer;
        public MjpegFrameSource(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            VideoBuffer = new MjpegFrameAssembler(memoryManager);
            VideoBuffer.FrameReceived = OnMjpegFrameReceived;
        }
        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            // OpenStream does not touch VideoBuffer, so any partial frame in it carries over, and
            // the method always returns true.
            sessionId = Guid.NewGuid();
            startTicks = 0;
            streamId = Guid.NewGuid();
            endTicks = 0;
            return true;
        }
        protected void OnMjpegFrameReceived(RawMJPEGFrame frame)
        {
            LegacyFrameProvider.StampFrame(frame);
            base.PushFrame(frame);
        }
    }
}
