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
        protected Mpeg4FrameParser frameParser = new Mpeg4FrameParser();

        public Mpeg4StreamBase(ConnectionParameters connectionSettings, SubStreamParameters newSettings)
            : base(connectionSettings, newSettings)
        {
            frameParser.FrameParsed = OnMpeg4FrameReceived;
        }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            frameParser.Reset();

            VideoStreamId = Guid.NewGuid();
            VideoFrameIndex = 0;
            AudioStreamId = Guid.NewGuid();
            AudioFrameIndex = 0;

            return true;
        }

        protected void OnMpeg4FrameReceived(RawMPEG4Frame f)
        {
            FrameDispatcher.InitializeFrame(f);

            base.OnFrameReceived(f);
        }
    }
}
