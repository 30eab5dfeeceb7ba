/*
 * Adapts an untyped DecodedAsyncDistributor for a subscriber that wants frames of type TFrame. The
 * constructor registers a handler on the async distributor. Each decoded notification is forwarded
 * through FrameDecoded when the frame is null or a TFrame, and generation errors also raise
 * FrameDecodedWithError, throttled to once per 5000 ms window. Dispose unhooks the handler and
 * disposes the async distributor, so this object owns it.
 */
namespace QuabeTec.DecodingServer.ClientSide.VideoProviding
{
    using Gardalor.DecodingProviding;
    using Gardalor.DecodingSystem;
    using System;

    internal sealed class DecodedVideoDistributor<TFrame> :

        DisposeNotifier,

        IDecodedVideoDistributor<TFrame>,

        IDisposable

        where TFrame : IFrameSnapshot
    {
        public DecodedVideoDistributor(
            DecodedAsyncDistributor decodedAsyncDistributor,
            Guid subscriberId)
        {
            if (decodedAsyncDistributor == null)
                throw new ArgumentNullException(nameof(decodedAsyncDistributor));
            _decodedAsyncDistributor = decodedAsyncDistributor;
            SubscriberId = subscriberId;
            _decodedAsyncDistributor.AddFrameDecodedHandler(DecodedAsyncDistributorOnDecoded);
        }

        public event Action<DecodedFrameStatus, TFrame> FrameDecoded;
        public event Action FrameDecodedWithError;

        public Guid SubscriberId { get; }

        private void DecodedAsyncDistributorOnDecoded(DecodedFrameStatus decodedFrameStatus, IDecodedFrame decodedFrame)
        {
            RaiseOnDecoded(decodedFrameStatus, decodedFrame);
            // Forwarding happens first, so subscribers see every status, errors included, before
            // the throttled error event.
            switch (decodedFrameStatus)
            {
                case DecodedFrameStatus.GenerationError:
                    //выставляем событие, что есть ошибки после таймаута с начала ловли ошибки
                    if (FrameRateHelper.CheckForchangeValueHasPassedTimeout(_timeOfFirstDetectionDecodedError, TimeoutBeetweenGenerationErrorsEventsMs))
                    {
                        _timeOfFirstDetectionDecodedError = Environment.TickCount;
                        RaiseOnDecodedWithError();
                    }
                    break;
            }
        }
        private void RaiseOnDecoded(DecodedFrameStatus decodedFrameStatus, IDecodedFrame decodedFrame)
        {
            // Frames of any other type are dropped without notice; a null frame is still passed
            // on, with the status telling subscribers what happened.
            if (decodedFrame == null || decodedFrame is TFrame)
            {
                TFrame typedvideoFrame = (TFrame)decodedFrame;
                FrameDecoded?.Invoke(decodedFrameStatus, typedvideoFrame);
            }
        }
        private void RaiseOnDecodedWithError()
        {
            FrameDecodedWithError?.Invoke();
        }

        public override void Dispose()
        {
            base.Dispose();
            // The events are cleared before the source is unhooked, so no subscriber handler is
            // left after disposal.
            FrameDecoded = null;
            FrameDecodedWithError = null;
            _decodedAsyncDistributor.RemoveFrameDecodedHandler(DecodedAsyncDistributorOnDecoded);
            ((IDisposable)_decodedAsyncDistributor).Dispose();
        }
        private int _timeOfFirstDetectionDecodedError = Environment.TickCount;
        private const int TimeoutBeetweenGenerationErrorsEventsMs = 5000;
        private readonly DecodedAsyncDistributor _decodedAsyncDistributor;
    }
}
