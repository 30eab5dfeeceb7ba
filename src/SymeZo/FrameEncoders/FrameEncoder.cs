/*
 * Buffers incoming video frames in a bounded queue. A background encoding thread, created on the
 * first attach, takes frames from that queue and turns each into an MJPEG frame: MJPEG input is
 * passed through, and other input is decoded, downscaled and rotated as needed, then JPEG-encoded.
 * A copy goes to every subscriber whose rate limit allows a frame now. Attach and detach change a
 * dictionary under its own lock, then publish an array snapshot that the thread reads without
 * locking, and wake the thread through an event. A last encoded frame, refreshed at most once per
 * update period, gives new subscribers an image at once if it is under 10 seconds old.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.Image;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using SymeZo.Config;
using SymeZo.Decoders;
using SymeZo.Utils;
using BrirarelSDK;
using Util.LogHelper;
using CommonTools.DataQueue;

namespace SymeZo.FrameEncoders
{
    public class FrameEncoder : IDisposable
    {
        /// <summary>
        /// Keyed by subscriber id, and also used as the lock object for attach, detach and
        /// CountSubscribers. Dictionary.Add throws if the same id is attached twice.
        /// </summary>
        private readonly Dictionary<Guid, Subscriber> _subscrListNewFrame = new Dictionary<Guid, Subscriber>();
        /// <summary>
        /// Replaced as a whole array by UpdateEncoderSubscribers and never changed in place, so the
        /// encoding thread can read it without a lock.
        /// </summary>
        private volatile Subscriber[] _encoderSubscribers = new Subscriber[0];
        /// <summary>
        /// Lets the idle encoding thread (no subscribers) wake before its one-second wait ends when
        /// subscribers change.
        /// </summary>
        private readonly AutoResetEvent _encoderSubscribersChangedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Reused on every loop pass to avoid allocation, so the list returned by
        /// GetReadyForNewFrameSubscribers is valid only until its next call.
        /// </summary>
        private readonly List<Subscriber> _newFrameReadySubscribers = new List<Subscriber>();

        private int _resolutionX;
        private int _resolutionY;

        public int ResolutionX
        {
            get { return _resolutionX; }
            set { _resolutionX = value; }
        }

        public int ResolutionY
        {
            get { return _resolutionY; }
            set { _resolutionY = value; }
        }

        /// <summary>
        /// Set by ConvertFrame after a decode. While their product is zero, the MJPEG passthrough
        /// shortcut is skipped, so at least one frame is decoded first.
        /// </summary>
        public int OriginalResolutionX;
        public int OriginalResolutionY;

        private Thread _encodingThread;
        protected const int IdleCycleDelayTime = 100; // в обычном состоянии ждем кадров в этом потоке с таким таймаутом
        /// <summary>
        /// How long a cached decision that MJPEG input needs no scaling is trusted before the next
        /// frame is decoded again to recheck it.
        /// </summary>
        private const int CheckConvertIntervalMs = 60000;
        /// <summary>
        /// Also serves as the 1000 ms numerator that turns an fps value into a per-frame delay, and
        /// as the idle wait timeout.
        /// </summary>
        private const int LastEncodedFrameUpdatePeriodMs = 1000;
        /// <summary>
        /// _scaledBitmap, _rotatedBitmap and _compressedBitmap are reused between conversions,
        /// which relies on ConvertFrame running under _convertLock.
        /// </summary>
        private byte[] _scaledBitmap;
        private int _scaledStride;
        private byte[] _compressedBitmap;

        protected OnlyCompleteFramesQueue VideoQueue = new OnlyCompleteFramesQueue(20, 5000, false);

        private readonly int _globalDelay; // если задеелать глобальный FPS-лимит на камере в мс
        private int _lastTimeGlobalDelayUsed;

        /// <summary>
        /// Starts true and is recomputed on every attach and detach from the P-frame setting and
        /// from whether any subscriber is fullscreen.
        /// </summary>
        protected volatile bool OnlyIFrames = true;
        private readonly bool _globalOnlyIFrames;

        private readonly bool _allowOriginalMjpeg;

        /// <summary>
        /// Refreshed from LimitCpuUsage during each conversion, and forced true by the encoding
        /// loop when every subscriber is overloaded; it makes the dequeue skip frames that are not
        /// I-frames.
        /// </summary>
        protected bool WaitForIFrame;

        /// <summary>
        /// Cache for the passthrough check: true once a decoded MJPEG frame needed no scaling, with
        /// the tick time of that check.
        /// </summary>
        private bool _sameResLastTime;
        private int _sameResLastChecked;

        /// <summary>
        /// Guarded by _lastOutFrameLock. When _lastOutFrameUnencoded is true, the stored frame is
        /// raw MJPEG saved by the idle path, and it is converted only when handed out.
        /// </summary>
        private volatile FrameRef _lastOutFrame;
        private readonly ReaderWriterLockSlim _lastOutFrameLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        private volatile bool _lastOutFrameUnencoded;
        private int? _lastTimeOutFrameUpdated;

        private byte[] _rotatedBitmap;

        protected RotationModes RotationMode;

        public FrameEncoder(FrameDecodingService frameDecodingService, int resolutionX, int resolutionY, int globalFpsLimit, bool usePFrames, bool allowOriginalMjpeg, RotationModes rotationMode, bool minQueueSize = false)
        {
            _resolutionX = resolutionX;
            _resolutionY = resolutionY;
            _allowOriginalMjpeg = allowOriginalMjpeg;
            RotationMode = rotationMode;
            // The synchronous decoder is taken once here and used by every ConvertFrame call.
            _syncDecoder = frameDecodingService.GetSyncDecoder(false);
            // Example: globalFpsLimit 25 gives 1000 / 25 = 40 ms between loop passes.
            _globalDelay = globalFpsLimit == 0 ? 0 : LastEncodedFrameUpdatePeriodMs/globalFpsLimit; // если fps = 0, то отдаем сразу
            _globalOnlyIFrames = !usePFrames;
            VideoQueue.MaxSize = GetCameraQueueMaxSize(minQueueSize, globalFpsLimit);
        }

        /// <summary>
        /// Examples: fps 25 gives (int)20.0 = 20; fps 1 gives 0, raised to 1; fps 50 gives 40,
        /// capped to 30; fps 0 gives 20. Requesting the minimal size returns minCameraQueueSize,
        /// which defaults to 2.
        /// </summary>
        public static int GetCameraQueueMaxSize(bool needMminQueueSize, int fps, int minCameraQueueSize = 2)
        {
            if (needMminQueueSize) return minCameraQueueSize;
            if (fps == 0) return 20;
            return Math.Min(Math.Max(1, (int)(fps * 0.8)), 30);
        }

        private readonly Guid _id = Guid.NewGuid();

        public Guid Id
        {
            get { return _id; }
        }

        private readonly object _convertLock = new object();

        /// <summary>
        /// Returns a new FrameRef owned by the caller (a copy of the input or a newly built MJPEG
        /// frame), or null when decoding yields nothing or a later step throws. The whole body is
        /// under _convertLock because it is called both from the encoding thread and, through
        /// GetLastEncodedFrame, from the thread calling AttachFrameQueue, and both share the
        /// reusable buffers.
        /// </summary>
        private FrameRef ConvertFrame(FrameRef frameRef)
        {
            lock (_convertLock)
            {
            GatewayServerBuilder gatewayServerBuilder;
            // This throw is outside the try below, so it propagates to the caller; in the encoding
            // thread it reaches the outer catch, which logs it and ends the loop.
            if (!GatewayServerBuilder.TryGatewayServerBuilder(out gatewayServerBuilder))
                throw new GardalorException("null reference gateway server builder, convert ref frame");

            WaitForIFrame = gatewayServerBuilder.LimitCpuUsage();
            // Passthrough without decoding needs MJPEG input, no rotation and a known original
            // size. It then also needs either original MJPEG to be allowed or a same-resolution
            // result cached within the last 60 s.
            if (frameRef.FrameWrapper.IsMjpeg() && RotationMode == RotationModes.None && OriginalResolutionX * OriginalResolutionY != 0)
            {
                if(_allowOriginalMjpeg || (_sameResLastTime && !Helpers.IsTimeLimitExceeded(_sameResLastChecked, CheckConvertIntervalMs)))
                    return frameRef.GetCopy();
            }

            using (var decodedFrame = _syncDecoder.DecodeVideoFrame(frameRef, true))
            {
                if(decodedFrame == null)
                    return null;

                try
                {
                    var origBitmap = decodedFrame.GetBytes();
                    // Bits per pixel are turned into bytes, e.g. a 24-bit format gives 3.
                    var bytesPerPixel = PixelFormatHelper.GetBitsPerPixel(decodedFrame.PixelFormat) / 8;
                    int targetWidth, targetHeight;
                    var originalWidth = decodedFrame.ResolutionX;
                    var originalHeight = decodedFrame.ResolutionY;
                    OriginalResolutionX = originalWidth;
                    OriginalResolutionY = originalHeight;

                    // Stays true only after a successful scale. Every path that uses the decoded
                    // bitmap unscaled sets it to false.
                    bool usingOriginalBitmap = true;
                    // Scales only when both sides exceed the target by more than 20%. For a
                    // 640x480 target, 1920x1080 is scaled (1920 > 768 and 1080 > 576), but 720x576
                    // is not (720 <= 768).
                    if (decodedFrame.ResolutionX > _resolutionX * 1.2 && decodedFrame.ResolutionY > _resolutionY * 1.2)
                    {
                        // необходимо уменьшить разрешение кадра
                        var resolutionXYRatio = 1d * _resolutionX / _resolutionY;
                        var frameXYRatio = 1d * originalWidth / originalHeight;
                        // When aspect ratios differ by more than 10%, the target is fitted on one
                        // side and the other side keeps the source ratio. Example: target 640x480
                        // (1.333) and source 1920x1080 (1.778) differ by 0.333, so the result is
                        // 640 wide and 1080 * 640 / 1920 = 360 high.
                        if (Math.Abs(resolutionXYRatio - frameXYRatio)/resolutionXYRatio > 0.1)
                        {
                            if (resolutionXYRatio < frameXYRatio)
                            {
                                targetWidth = _resolutionX;
                                targetHeight = originalHeight * _resolutionX / originalWidth;
                            }
                            else
                            {
                                targetWidth = originalWidth * _resolutionY / originalHeight;
                                targetHeight = _resolutionY;
                            }
                        }
                        else
                        {
                            targetWidth = _resolutionX;
                            targetHeight = _resolutionY;
                        }

                        WaitForIFrame = gatewayServerBuilder.LimitCpuUsage();
                        // The previous buffer is passed in and the returned buffer and stride are
                        // kept for the next frame of the target size.
                        var tmpResult = BitmapHelpers.ComputeBuffer(_scaledBitmap, targetWidth, targetHeight, PixelFormatHelper.GetBitsPerPixel(decodedFrame.PixelFormat));
                        _scaledBitmap = tmpResult.Buffer;
                        _scaledStride = tmpResult.Stride;
                        // If scaling fails, the decoded bitmap is used at its own size instead of
                        // dropping the frame.
                        if (
                            !ImageScaler.ScaleImage(origBitmap, _scaledBitmap, 0, decodedFrame.ResolutionX, decodedFrame.ResolutionY, bytesPerPixel,
                                decodedFrame.Stride, targetWidth, targetHeight, _scaledStride, IppScaleQuality.Fast))
                        {
                            usingOriginalBitmap = false;
                            _scaledBitmap = origBitmap;
                            targetWidth = originalWidth;
                            targetHeight = originalHeight;
                            _scaledStride = decodedFrame.Stride;
                            Logger.Warn("Не удалось отресайзить кадр, используем как есть.");
                        }
                    }
                    else
                    {
                        usingOriginalBitmap = false;
                        // From here _scaledBitmap refers to the decoded frame's bytes rather than
                        // to a buffer owned by this class.
                        _scaledBitmap = origBitmap;
                        targetWidth = originalWidth;
                        targetHeight = originalHeight;
                        _scaledStride = decodedFrame.Stride;
                    }

                    // An unscaled, unrotated MJPEG source would gain nothing from re-encoding, so
                    // the input is copied. The decision is also cached with its tick time, which
                    // enables the shortcut above for the next 60 s.
                    if (!usingOriginalBitmap && decodedFrame.Codec.IsMjpeg() && RotationMode == RotationModes.None)
                    {
                        _sameResLastChecked = Environment.TickCount;
                        _sameResLastTime = true;
                        return frameRef.GetCopy();
                    }

                    int rotatedStride;
                    byte[] rotatedBitmap;
                    // For 90 and 270 degrees the rotated buffer has width and height swapped; 180
                    // degrees keeps them.
                    if (RotationMode != RotationModes.None)
                    {
                        var targetRotatedWidth = RotationMode == RotationModes.Angle180 ? targetWidth : targetHeight;
                        var targetRotatedHeight = RotationMode == RotationModes.Angle180 ? targetHeight : targetWidth;
                        var tmpResult = BitmapHelpers.ComputeBuffer(_rotatedBitmap, targetRotatedWidth, targetRotatedHeight, 8 * bytesPerPixel);
                        _rotatedBitmap = tmpResult.Buffer;
                        rotatedStride = tmpResult.Stride;
                        rotatedBitmap = _rotatedBitmap;
                    }
                    else
                    {
                        rotatedBitmap = _scaledBitmap;
                        rotatedStride = _scaledStride;
                    }

                    switch (RotationMode)
                    {
                        case RotationModes.Angle180:
                            if (
                                !ImageScaler.Rotate(_scaledBitmap, targetWidth, targetHeight, bytesPerPixel,
                                    _scaledStride, rotatedBitmap, targetWidth, targetHeight, rotatedStride, 180))
                                throw new Exception("Не удалось повернуть кадр");
                            break;
                        case RotationModes.Angle90:
                        case RotationModes.Angle270:
                            if (
                                !ImageScaler.Rotate(_scaledBitmap, targetWidth, targetHeight, bytesPerPixel,
                                    _scaledStride, rotatedBitmap, targetHeight, targetWidth, rotatedStride, RotationMode == RotationModes.Angle90 ? 90 : -90))
                                throw new Exception("Не удалось повернуть кадр");
                            // The swap makes the JPEG encoder see the rotated size, e.g. 640x360
                            // turned by 90 degrees becomes 360x640.
                            var tmp = targetWidth;
                            targetWidth = targetHeight;
                            targetHeight = tmp;
                            break;
                    }

                    WaitForIFrame = gatewayServerBuilder.LimitCpuUsage();

                    // The output buffer is at least as long as the raw scaled bitmap. It is
                    // reallocated only when too short, so it never shrinks.
                    if (_compressedBitmap == null || _compressedBitmap.Length < _scaledBitmap.Length)
                        _compressedBitmap = new byte[_scaledBitmap.Length];

                    // length goes in as the buffer capacity and comes back by ref as the number of
                    // bytes written.
                    var length = _compressedBitmap.Length;
                    ImageEncoders.StdEncodeJPEG(rotatedBitmap, targetWidth, targetHeight, bytesPerPixel, rotatedStride, _compressedBitmap, ref length, 50);
                    // Copying into an exact-size array keeps the returned frame independent of
                    // _compressedBitmap, which the next conversion overwrites.
                    var compressedFrameData = new ReusableArray<byte>(new byte[length]);
                    Buffer.BlockCopy(_compressedBitmap, 0, compressedFrameData.Data, compressedFrameData.Offset, length);

                    // The decoded frame's timestamp and the source id are carried over to the new
                    // MJPEG frame.
                    var compressedFrame = new RawMJPEGFrame() { UndecodedRefData = new ByteArrayReference(compressedFrameData.Data), TimeStamp = decodedFrame.TimeStamp };
                    var resultFrame = new FrameRef(RawFrameWrapper.CreateFromRawFrame(compressedFrame), frameRef.SrcId);
                    return resultFrame;
                }
                catch (ThreadAbortException)
                {}
                catch (Exception e)
                {
                    Logger.Error(e, "sdfesyfrtufy");
                }
            }
            return null;
            }
        }

        private void EncodeFramesFunc()
        {
            PrepareFrameEncoder();
            try
            {
                // Until one frame has been converted, the I-frame wait is skipped, so the first
                // available frame is tried.
                var alwaysDecodeFirstFrame = true;
                _lastTimeGlobalDelayUsed = Environment.TickCount;
                while (!_terminated)
                {
                    var subscribers = _encoderSubscribers; // immutable volatile copy
                    if (subscribers.Length != 0)
                    {
                        var readySubscribers = GetReadyForNewFrameSubscribers(subscribers);
                        if (readySubscribers.Count != 0)
                        {
                            var curTime = Environment.TickCount;
                            // When every subscriber's queue is more than half full, only I-frames
                            // are taken for this pass, which discards dependent frames and lets
                            // the queues drain.
                            if (subscribers.All(subscriber => subscriber.IsOverloaded))
                                WaitForIFrame = true;

                            FrameRef rawFrame = null;
                            if (TryDequeueAndConvertFrame(ref alwaysDecodeFirstFrame, out rawFrame))
                            {
                                // Each ready subscriber gets its own copy; the converted frame
                                // itself is disposed when the using block ends.
                                using (rawFrame)
                                {
                                    foreach (var subscriber in readySubscribers)
                                    {
                                        subscriber.AddFrame(rawFrame.GetCopy(), curTime);
                                    }

                                    // The last-encoded-frame snapshot is refreshed only when
                                    // Helpers.TimeLimitExceeded reports that the update period has
                                    // passed, not for every frame.
                                    if (Helpers.TimeLimitExceeded(ref _lastTimeOutFrameUpdated, LastEncodedFrameUpdatePeriodMs, true))
                                        SetLastEncodedFrame(rawFrame, false);
                                }
                            }
                        }

                        // A global fps limit overrides per-subscriber pacing; without one, the
                        // loop sleeps until the soonest subscriber may take a frame.
                        if (_globalDelay != 0)
                            MakeExplicitDelay();
                        else
                            MakeSubscriberBasedDelay(subscribers);
                    }
                    else
                    {
                        // With no subscribers, a frame is still taken about once per period and
                        // kept as the last encoded frame, so the next attach gets a recent image.
                        if (Helpers.TimeLimitExceeded(ref _lastTimeOutFrameUpdated, LastEncodedFrameUpdatePeriodMs, true))
                        {
                            SaveLastFrameForFuture();
                        }
                        _encoderSubscribersChangedEvent.WaitOne(LastEncodedFrameUpdatePeriodMs);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Произошла ошибка в потоке кодирования кадров");
            }
        }

        /// <summary>
        /// Collects the subscribers whose GetDelay is zero into the shared reusable list.
        /// </summary>
        private IList<Subscriber> GetReadyForNewFrameSubscribers(Subscriber[] subscribers)
        {
            _newFrameReadySubscribers.Clear();
            foreach (var subscriber in subscribers)
            {
                if (subscriber.IsReady())
                    _newFrameReadySubscribers.Add(subscriber);
            }
            return _newFrameReadySubscribers;
        }

        private void MakeSubscriberBasedDelay(Subscriber[] subscribers)
        {
            var sleepTime = CalcSubscriberBasedDelay(subscribers);
            if (sleepTime > 0)
            {
                Thread.Sleep(sleepTime);
            }
        }

        /// <summary>
        /// Sleeps for what remains of the global interval since the previous call. Example: with
        /// _globalDelay 40 and 15 ms elapsed, it sleeps 25 ms. Time spent dequeuing and converting
        /// counts toward the interval.
        /// </summary>
        private void MakeExplicitDelay()
        {
            var delta = Math.Abs(Environment.TickCount - _lastTimeGlobalDelayUsed);
            var sleepTime = _globalDelay - delta;
            if (sleepTime > 0)
            {
                Thread.Sleep(sleepTime);
            }
            _lastTimeGlobalDelayUsed = Environment.TickCount;
        }

        /// <summary>
        /// рассчитывает минимальное время ожидания до минимального доступного времени перезакачки до соответствия предельной частоты подписчика
        /// </summary>
        private int CalcSubscriberBasedDelay(Subscriber[] subscribers)
        {
            var result = 0;
            foreach (var subscriber in subscribers)
            {
                int tmp = subscriber.GetDelay();
                if (tmp == 0)
                    return tmp; // лимит с вероятностью достаточно скоро потребует нового кадра
                result = result == 0 ? tmp : Math.Min(result, tmp);
            }

            return result;
        }

        protected virtual void PrepareFrameEncoder()
        { }

        /// <summary>
        /// Dequeues one frame, waits for an I-frame if the current policy requires one, then
        /// converts it. Returns false when the queue yields nothing within the timeout or the
        /// conversion gives null.
        /// </summary>
        private bool TryDequeueAndConvertFrame(ref bool alwaysDecodeFirstFrame, out FrameRef outFrame)
        {
            outFrame = null;
            var frame = GetFrameFromActiveQueue();
            if (frame == null)
                return false;

            if (ShouldWaitForIndependentFrame(alwaysDecodeFirstFrame, frame))
            {
                frame.Dispose();
                var waitingStart = Environment.TickCount;
                // Drops frames until an I-frame arrives. When WaitForIFrame is set and 2 s have
                // passed, the current frame is accepted anyway, so the loop stops dropping frames.
                while ((frame = GetFrameFromActiveQueue()) != null)
                {
                    if (frame.FrameWrapper.IsIFrame)
                        break;
                    if (WaitForIFrame && Helpers.IsTimeLimitExceeded(ref waitingStart, 2000))
                        break;
                    frame.Dispose();
                }
                if (frame == null)
                    return false;
            }

            // The dequeued frame is disposed after conversion; outFrame is a separate FrameRef.
            using (frame)
                outFrame = ConvertFrame(frame);

            if (outFrame == null)
                return false;

            alwaysDecodeFirstFrame = false; // первый раз получившийся кадр в коде выше всегда конвертится (если удачно), дальше не обязательно - нас устроит предыдущий
            return true;
        }

        /// <summary>
        /// No wait is needed for MJPEG, since every frame stands alone, or for the first frame, or
        /// when neither I-frame flag is set.
        /// </summary>
        private bool ShouldWaitForIndependentFrame(bool alwaysDecodeFirstFrame, FrameRef frame)
        {
            var frameWrapper = frame.FrameWrapper;
            if (!alwaysDecodeFirstFrame && !frameWrapper.IsMjpeg() && (OnlyIFrames || WaitForIFrame))
            {
                return !frameWrapper.IsIFrame;
            }
            return false;
        }

        /// <summary>
        /// Virtual so derived classes can supply frames from another source; the base version
        /// blocks up to IdleCycleDelayTime.
        /// </summary>
        protected virtual FrameRef GetFrameFromActiveQueue()
        {
            return VideoQueue.Dequeue(IdleCycleDelayTime);
        }

        /// <summary>
        /// Stores a copy and disposes the previous one under the write lock; the caller keeps
        /// ownership of frameRef.
        /// </summary>
        private void SetLastEncodedFrame(FrameRef frameRef, bool frameUnencoded)
        {
            if (frameRef == null)
                throw new ArgumentNullException("frameRef");

            try
            {
                _lastOutFrameLock.EnterWriteLock();
                if (_lastOutFrame != null)
                    _lastOutFrame.Dispose();
                _lastOutFrameUnencoded = frameUnencoded;
                _lastOutFrame = frameRef.GetCopy();
            }
            finally
            {
                _lastOutFrameLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// MJPEG is stored raw and flagged unencoded, which defers its conversion to
        /// GetLastEncodedFrame. Other frames are converted only when the I-frame policy allows
        /// them.
        /// </summary>
        private void SaveLastFrameForFuture()
        {
            using (var frame = GetFrameFromActiveQueue())
            {
                if (frame == null || frame.FrameWrapper == null)
                    return;
                if (frame.FrameWrapper.IsMjpeg())
                {
                    SetLastEncodedFrame(frame, true); // костыль на потом
                    return;
                }
                if ((!OnlyIFrames && !WaitForIFrame) || frame.FrameWrapper.IsIFrame)
                {
                    using (var converted = ConvertFrame(frame))
                    {
                        if (converted != null)
                            SetLastEncodedFrame(converted, false);
                    }
                }
            }
        }

        /// <summary>
        /// Example: fps 10 gives a desired delay of 1000 / 10 = 100 ms per frame; fps 0 gives 0,
        /// meaning no rate limit.
        /// </summary>
        public void AttachFrameQueue(Guid subscrId, DataQueue<FrameRef> queue, int fps, bool fullscreenMode)
        {
            lock (_subscrListNewFrame)
            {
                var desiredDelay = (fps == 0) ? 0 : LastEncodedFrameUpdatePeriodMs / fps;
                var subscr = new Subscriber(queue, desiredDelay, fullscreenMode);

                _subscrListNewFrame.Add(subscrId, subscr);
                // This runs under the dictionary lock and may call ConvertFrame, so the attach
                // waits for any conversion in progress.
                var lastEncodedFrame = GetLastEncodedFrame();
                if (lastEncodedFrame != null)
                    subscr.AddFrame(lastEncodedFrame, Environment.TickCount);

                // P-frames are used when allowed globally. Otherwise only I-frames are used,
                // unless some subscriber is in fullscreen mode.
                if (!_globalOnlyIFrames)
                    OnlyIFrames = false;
                else
                    OnlyIFrames = !_subscrListNewFrame.Any(item => item.Value.FullscreenMode);

                UpdateEncoderSubscribers();

                // The thread is started only once; _terminated is cleared before Start so the loop
                // does not exit at once.
                if (_encodingThread != null)
                    return;
                _encodingThread = ThreadUtils.CreateThread(EncodeFramesFunc, "EncodeThread");
                _terminated = false;
                _encodingThread.Start();
            }
        }


        /// <summary>
        /// The copy is taken under the read lock, and the lock is released before any conversion,
        /// so a slow conversion does not block SetLastEncodedFrame.
        /// </summary>
        private FrameRef GetLastEncodedFrame()
        {
            FrameRef tmp;
            bool unencoded;
            try
            {
                _lastOutFrameLock.EnterReadLock();
                if (_lastOutFrame == null)
                    return null;
                tmp = _lastOutFrame.GetCopy();
                unencoded = _lastOutFrameUnencoded;
            }
            finally
            {
                _lastOutFrameLock.ExitReadLock();
            }
            using (tmp)
            {
                // A stored frame whose timestamp is more than 10 seconds before DateTime.UtcNow is
                // not handed out.
                if ((DateTime.UtcNow - tmp.FrameWrapper.TimeStamp).TotalSeconds > 10)
                    return null;
                // Returns a new FrameRef owned by the caller; tmp is disposed either way.
                return unencoded ? ConvertFrame(tmp) : tmp.GetCopy();
            }
        }

        /// <summary>
        /// Removing an unknown id has no effect. The thread keeps running with no subscribers and
        /// falls into its idle branch.
        /// </summary>
        public void DetachFrameQueue(Guid subscrId)
        {
            lock (_subscrListNewFrame)
            {
                _subscrListNewFrame.Remove(subscrId);

                if (!_globalOnlyIFrames)
                    OnlyIFrames = false;
                else
                    OnlyIFrames = !_subscrListNewFrame.Any(subscr => subscr.Value.FullscreenMode);

                UpdateEncoderSubscribers();
            }
        }

        public int CountSubscribers
        {
            get
            {
                int result;
                lock (_subscrListNewFrame)
                {
                    result = _subscrListNewFrame.Count;
                }
                return result;
            }
        }

        /// <summary>
        /// Stops the loop through _terminated, which is checked once per pass, and waits up to 5 s
        /// for the thread. An idle pass can block up to one second on the event first.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;
            if (_encodingThread == null)
            {
                VideoQueue.Dispose();
                return;
            }

            _terminated = true;
            if (!ThreadUtils.TryJoin(_encodingThread, 5000))
                Logger.Warn(string.Format("Не завершился поток энкодера кадров, id = : {0}", _encodingThread.ManagedThreadId));

            _encodingThread = null;

            if (_lastOutFrame != null)
                _lastOutFrame.Dispose();

            VideoQueue.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private readonly SyncFrameDecoder _syncDecoder;

        private volatile bool _terminated;

        /// <summary>
        /// Called under the dictionary lock. A new array each time means the thread's snapshot
        /// never changes while it iterates.
        /// </summary>
        private void UpdateEncoderSubscribers()
        {
            _encoderSubscribers = _subscrListNewFrame.Values.ToArray();
            _encoderSubscribersChangedEvent.Set();
        }

        /// <summary>
        /// Holds one consumer's queue and rate limit, measured from the tick times of its last
        /// frames (at most MaxCount of them).
        /// </summary>
        private class Subscriber
        {
            public Subscriber(DataQueue<FrameRef> frameQueue, int desiredDelay, bool fullscreenMode)
            {
                _frameQueue = frameQueue;
                _desiredDelay = desiredDelay;
                FullscreenMode = fullscreenMode;
                _statQueue = new Queue<int>(MaxCount);
            }
            private readonly DataQueue<FrameRef> _frameQueue;
            private readonly int _desiredDelay;
            private int? _lastTimeFrameAdded;

            public readonly bool FullscreenMode;
    
            public void AddFrame(FrameRef frame, int timestampMs)
            {
                _frameQueue.Enqueue(frame);

                // A gap that Helpers.TimeLimitExceeded reports for the update period clears the
                // history, so the rate is measured afresh.
                if (Helpers.TimeLimitExceeded(ref _lastTimeFrameAdded, LastEncodedFrameUpdatePeriodMs, false))
                    _statQueue.Clear(); // потери кадров, пересчитываем все

                _statQueue.Enqueue(timestampMs);
                while (_statQueue.Count > MaxCount) 
                    _statQueue.Dequeue(); // следим, чтоб всегда было в пределах разумного
            }

            public bool IsReady()
            {
                return this.GetDelay() == 0;
            }

            /// <summary>
            /// Returns how long to wait before another frame would exceed the desired rate over the
            /// recorded window. Example: desiredDelay 100 with 5 stamps, the oldest 350 ms ago,
            /// gives 100 * 5 - 350 = 150 ms; if the oldest were 600 ms ago, the result would be
            /// negative and is clamped to 0, meaning ready.
            /// </summary>
            public int GetDelay()
            {
                if (_desiredDelay == 0 || _statQueue.Count == 0)
                    return 0; // готовы принять сразу или уже в очереди в закодированном виде есть хоть один кадр.
                // Считаем. когда освободится есть в очереди кадр (даже если WaitForIFrame, это только поможет, т.к. мы наверняка выдали этому подписчику lastEncodedFrame,
                // если есть было много подписчиков, но потом удалились, ситуацию исправит обработчик закрытия камеры, перезапустив очереди подписчиков соединений)
                var firstFrameTimestamp = _statQueue.Peek();
                var curTime = Environment.TickCount;
                var linearDelay = Math.Abs(curTime - firstFrameTimestamp);
                var workingDelay = (_desiredDelay * _statQueue.Count) - linearDelay;
                if (workingDelay < 0)
                    workingDelay = 0;
                return workingDelay;
            }

            /// <summary>
            /// True when the queue holds more than half its capacity, e.g. 6 or more frames when
            /// MaxSize is 10.
            /// </summary>
            public bool IsOverloaded
            {
                get 
                {
                    return _frameQueue.Count > _frameQueue.MaxSize/2;
                }
            }

            private readonly Queue<int> _statQueue;
            /// <summary>
            /// Window size for rate tracking; at 10 fps, 30 stamps cover about 3 seconds.
            /// </summary>
            private const int MaxCount = 30;
        }
    }
}
