/*
 * Base for H.264 stream drivers. The constructor routes each frame that H264FrameParser reports to
 * OnH264Frame, which prepares it with SetupRawFrame and raises BuildNewFrameEvent. OpenStream only
 * resets the parser and gives both sub-streams new session ids and zeroed frame counters.
 */
using System;
using System.Threading;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;

namespace CameraStreaming
{
    public abstract class H264StreamDriverBase : StreamHelpers.FrameDispatcher
    {
        protected H264FrameParser StreamHelper = new H264FrameParser();

        public H264StreamDriverBase(ConnectionParameters connectionParam, SubStreamParameters subStreamParam)
            : base(connectionParam, subStreamParam)
        {
            StreamHelper.FrameReceived = new H264FrameParser.FrameReceivedHandler(OnH264Frame);
        }

        protected override bool OpenStream(CancellationToken cancel)
        {
            StreamHelper.Reset();
            _primarySessionId = Guid.NewGuid();
            _primaryFrameCounter = 0L;
            _secondarySessionId = Guid.NewGuid();
            _secondaryFrameCounter = 0L;
            return true;
        }

        protected void OnH264Frame(RawH264Frame frame)
        {
            StreamHelpers.FrameDispatcher.SetupRawFrame(frame);
            base.BuildNewFrameEvent(frame);
        }
    }
}
