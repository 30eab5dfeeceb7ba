/*
 * Queues raw frames into the inherited dependent-frame decoder and decodes them on a worker thread
 * that the constructor starts. Each incoming frame also stores a timestamped marker in a delay
 * buffer. When buffering is on, that buffer holds decoding back until it releases markers or the
 * queue is already deep. The worker waits for the first queued frame, then dequeues, decodes and
 * distributes until it is cancelled or disposed, and then resets decoding. The disposed flag ends
 * both the loop and every wait.
 */
using System;
using System.Threading;
using Gardalor;
using Gardalor.Util;
using System.Collections.Generic;

using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Buffering;
using CommonTools.DataQueue;
using Gardalor.Config;
using Gardalor.DecodingSystem;


/// <summary>
/// Система асинхронного декодирования.
/// </summary>
internal class AsyncDecodingSystem : 
    DependentFrameDecoder, 
    IQueueWriter<FrameRef>, 
    IFrameDecodingSystem,
    IDisposable
{
    private readonly bool _useBuffering;

    /// <summary>
    /// Only the times at which markers are enqueued matter here, because the markers carry no data.
    /// </summary>
    private readonly DelayBuffer<BufferedFrameMarker> _mediaBuffer = new DelayBuffer<BufferedFrameMarker>(130.0, 12, 16, 40.0);
    /// <summary>
    /// Volatile because Dispose writes it on the caller's thread while the worker thread polls it.
    /// </summary>
    private volatile bool _isDisposed;
    
    private Guid _id = Guid.NewGuid();
    public Guid FrameQueueId { get { return _id; } set { _id = value; } }

    void IQueueWriter<FrameRef>.Enqueue(FrameRef frame)
    {
        //запись в медиа буфер
        _mediaBuffer.Enqueue(DateTime.UtcNow, new BufferedFrameMarker());

        EnqueueFrame(frame);
    }

    /// <summary>
    /// закрыта ли очередь
    /// </summary>
    bool IQueueWriter<FrameRef>.IsDisposed 
    { 
        get { return _isDisposed; }
    }

    public AsyncDecodingSystem(IDecoderFactory decodersFactory, IChannelsConfigReader channelsConfigReader, ChannelStreamTypes streamType, Guid srcId,
                               int maxRawFramesInQueue, Boolean useBuffering = false)
        : base(decodersFactory, channelsConfigReader, streamType, maxRawFramesInQueue)
    {
        _useBuffering = useBuffering;

        ThreadWrapper.Run(ProcessingFrames, "AsyncDecodingSystem " + srcId + " " + streamType,
                          ThreadUtils.ThreadMaxStackSize);
    }

    public override void Dispose()
    {
        _isDisposed = true;

        base.Dispose();
    }

    private void ProcessingFrames(ThreadArgs threadArgs)
    {
        try
        {
            WaitingBuffering();

            while (threadArgs.IsNotCanceled && !_isDisposed)
            {
                // Waits up to 100 ms. A null result means nothing arrived, and a NotReady status
                // with no frame and an empty map is distributed instead, so distribution happens
                // on every pass of the loop.
                using (var frame = dependentFrames.Dequeue(100))
                {
                    if (frame is object)
                    {

                        WaitingAddBuffering();

                        DecodeFrameAndDistribute(frame);
                    }
                    else
                        DistributeDecodedFrame(DecodedFrameStatus.NotReady, null, new Dictionary<Guid, bool>());
                }
            }

            ResetDecoding();

        }
        catch (Exception e)
        {
            ErrorLogger.LogException(e, "jskfmmgdmfdkdk");
        }
    }

    /// <summary>
    /// ожидаем пока не буфферизируем хотя бы один фрейм
    /// </summary>
    private void WaitingBuffering()
    {
        {
            while (!_isDisposed)
            {
                if (GetQueueSize() >= 1)
                    break;

                Thread.Sleep(30);
            }
        }

    }

    private void WaitingAddBuffering()
    {
        if (!_useBuffering)
            return;

        // With five or more frames already queued the wait is skipped. Otherwise it polls every 4
        // ms, and once the buffer reports data for the current time it drains every released
        // marker before decoding goes on.
        while (!_isDisposed && dependentFrames.Count < 5)
        {
            if (!_mediaBuffer.HasData(DateTime.UtcNow))
                Thread.Sleep(4);
            else
            {
                while (_mediaBuffer.Dequeue(DateTime.UtcNow) != null)
                    ;
                break;
            }
        }
    }

    private class BufferedFrameMarker : IDisposable, IReferencedData
    {
        public void Dispose()
        {
        }

        public IReferencedData CreateReferencedCopy()
        {
            // Returns itself because the marker has no state to copy.
            return this;
        }
    }
}
