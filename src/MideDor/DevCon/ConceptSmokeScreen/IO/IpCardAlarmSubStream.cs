using System.Threading;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.ConceptSmokeScreen.IO
{
    /// <summary>
    /// The Concept Smoke Screen IP Card's stream (MacroscopPlugin45's primary and custom streams). The card has no
    /// camera and its type offers only its outputs: as the NetPing and Quido modules' streams, it sends a placeholder
    /// picture about once a second so the stream still carries video, and, being the channel's primary stream, it gives
    /// the channel the card's outputs (IpCardDigitalOutputs: the session login, then the output posts).
    /// </summary>
    public class IpCardAlarmSubStream : CameraStreamBase, IDigitalOutputsControllerFactory
    {
        private const int MockMjpegFrameSendTimeoutMs = 1000;

        private readonly PlainVideoCodec _mjpegCodec = new PlainVideoCodec();

        private VideoStreamDecoder _mockMjpegPayloadProcessor;

        private int? _lastFrameUpdateTime;

        public IpCardAlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            return true;
        }

        protected override void ClearSources()
        {
        }

        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            _mockMjpegPayloadProcessor = new VideoStreamDecoder(memoryManager);
            _mockMjpegPayloadProcessor.FrameReceived += PushFrame;

            while (!cancellationToken.IsCancellationRequested && !isRunning)
            {
                if (TickTimeout.ExpireAndRestart(ref _lastFrameUpdateTime, MockMjpegFrameSendTimeoutMs, false))
                    _mockMjpegPayloadProcessor.Submit(FrameKinds.MockMjpegPayload, true, _mjpegCodec);
                cancellationToken.WaitHandle.WaitOne(100);
            }
        }

        public IDigitalOutputsController CreateDigitalOutputsController()
        {
            return new IpCardDigitalOutputs(conParams);
        }
    }
}
