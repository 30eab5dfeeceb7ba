/*
 * Feeds the encoder with frames from a real-time camera channel: PrepareFrameEncoder attaches the
 * base VideoQueue to the configured stream, and GetFrameFromActiveQueue reads from whichever queue
 * is active. When the alternative stream gives no frames for more than MaxFailedFrameDequeues
 * reads in a row, a second queue is attached to SubStreamA and read instead, with only I-frames.
 * Once VideoQueue receives frames again, reading switches back. Each switch clears the queue being
 * left, swaps the rotation mode and waits for an I-frame.
 */
using System;
using Gardalor;
using Gardalor.IO;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;

namespace SymeZo.FrameEncoders
{
    class RtFrameEncoder : FrameEncoder
    {
        #region Поля/константы/вложенные типы

        /// <summary>
        /// Subscriber id of the fallback queue, kept apart from Id so that queue can be detached on
        /// its own.
        /// </summary>
        private readonly Guid _advancedQueueId = Guid.NewGuid();

        private readonly RealTimeCameraChannel _rtChannel;
        private readonly OnlyCompleteFramesQueue _advancedVideoQueue = new OnlyCompleteFramesQueue(bufferingMs: 5000);
        /// <summary>
        /// Starts as VideoQueue and is replaced by _advancedVideoQueue only during fallback.
        /// </summary>
        private OnlyCompleteFramesQueue _activeVideoQueue;
        /// <summary>
        /// Counts empty reads in a row and is reset only when a frame arrives.
        /// </summary>
        private int _failedDequeueCnt;
        private const int MaxFailedFrameDequeues = 100;
        private const int StreamMissingTimeoutMs = 10000;

        private bool _switchedToMainStream;
        /// <summary>
        /// OnlyIFrames value saved on entering fallback and restored on leaving it.
        /// </summary>
        private bool _oldOnlyIFramesState;
        private readonly bool _forceUseMainVideoStream;

        #endregion

        #region Конструкторы

        public RtFrameEncoder(FrameDecodingService frameDecodingService, RealTimeCameraChannel rtChannel,
            int resolutionX, int resolutionY, int globalFpsLimit, bool usePFrames, bool allowOriginalMjpeg,
            RotationModes rotationMode, bool minQueueSize = false, bool forceUseMainVideoStream = false)
            : base(frameDecodingService, resolutionX, resolutionY, globalFpsLimit, usePFrames, allowOriginalMjpeg,
                rotationMode, minQueueSize)
        {
            _rtChannel = rtChannel;
            _activeVideoQueue = VideoQueue;
            _forceUseMainVideoStream = forceUseMainVideoStream;
        }

        #endregion

        #region Методы

        protected override void PrepareFrameEncoder()
        {
            // Forcing the main stream overrides the channel's alternative-stream setting.
            var streamType = _forceUseMainVideoStream
                ? ChannelStreamTypes.SubStreamA
                : (_rtChannel.ChDef.UseAlternativeStream ? ChannelStreamTypes.SubStreamB : ChannelStreamTypes.SubStreamA);
            _rtChannel.AttachFrameQueue(streamType, Id, VideoQueue);
        }

        protected override FrameRef GetFrameFromActiveQueue()
        {
            // VideoQueue stays attached during fallback, so a frame in it means the alternative
            // stream is delivering again.
            if (_switchedToMainStream && VideoQueue.Count > 0)
                //для кадров в очереди будет установлен последний режим поворота изображения
                SwitchToAnotherStream(switchToMainStream: false);

            var frame = _activeVideoQueue.Dequeue(100);
            // The counter rises on every empty read while not in fallback; for example, the 101st
            // empty read in a row triggers the switch if the channel uses the alternative stream.
            if (frame == null && !_switchedToMainStream && ++_failedDequeueCnt > MaxFailedFrameDequeues && _rtChannel.ChDef.UseAlternativeStream)
            {
                SwitchToAnotherStream(switchToMainStream: true);
                // Returns null; the next call reads from the new queue.
                return frame;
            }

            if (frame != null) _failedDequeueCnt = 0;
            return frame;
        }

        /// <summary>
        /// Переключает запрос кадров с основного потока на дополнительный и обратно.
        /// </summary>
        /// <param name="switchToMainStream">Если true, то переключаемся на основной поток. Если false , то  на альтернативный.</param>
        private void SwitchToAnotherStream(bool switchToMainStream)
        {
            _switchedToMainStream = switchToMainStream;

            if (_switchedToMainStream)
            {
                _rtChannel.AttachFrameQueue(ChannelStreamTypes.SubStreamA, _advancedQueueId, _advancedVideoQueue);
                _oldOnlyIFramesState = OnlyIFrames;
                OnlyIFrames = true;
            }
            else
            {
                _rtChannel.FullDetachFrameQueue(_advancedQueueId);
                OnlyIFrames = _oldOnlyIFramesState;
            }

            // Clearing before the reassignment empties the queue being left, so stale frames from
            // the other stream are not read later.
            _activeVideoQueue.Clear();
            _activeVideoQueue = _switchedToMainStream ? _advancedVideoQueue : VideoQueue;
            RotationMode = _switchedToMainStream
                ? _rtChannel.ChDef.MainStreamRotationMode
                : _rtChannel.ChDef.AltStreamRotationMode;

            WaitForIFrame = true;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Both ids are detached because either queue may still be attached.
            if (!disposing) return;
            _advancedVideoQueue.Dispose();
            _rtChannel.FullDetachFrameQueue(Id);
            _rtChannel.FullDetachFrameQueue(_advancedQueueId);
        }

        #endregion
    }
}
