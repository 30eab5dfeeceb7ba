/*
 * Moves media frames from a bounded result queue, filled by a RawHttpDataWorker, into an outside
 * frame queue writer. Start launches two background loops that share one cancellation token
 * source. One loop forwards frames: it waits while the overload controller reports critical status
 * on channels that are not rate-limited, and on rate-limited channels it pauses after each JPEG
 * frame in proportion to queue load. The other loop refreshes the estimated frame rate every ten
 * seconds. Stop cancels both loops, stops the worker and clears the queue; after Dispose, Start
 * and Stop throw.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer.RawProcessors;
using Gardalor.ClientServer.RawProcessors.Queues;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Util.TaskUtility;
using CommonTools.DataQueue;

internal class DataWorkerFramesProcessor : IDisposable {
    private readonly RawHttpDataWorker _dataWorker;
    private readonly AsyncRawHttpDataWorkerResultQueue _resultQueue;
    private readonly AuthInfo _authInfo;
    private readonly DataQueryChannelParams _queryParams;
    private readonly IQueueWriter<Gardalor.ClientServer.RawProcessors.MediaFrame> _inFramesQueueWriter;
    private readonly DataQueryCallback _overloadController;

    private CancellationTokenSource _cancellationTokenSource;
    private bool _isDisposed;
    private bool _isStarted;
    private readonly bool _isRateLimited;
    /// <summary>
    /// Pacing uses this rate until UpdateFrameRateAsync measures a nonzero frame interval.
    /// </summary>
    private double _frameRate = 25; // 25 кадров в секунду, адекватнее перепасть, чем недопасть

    public DataWorkerFramesProcessor(
        AuthInfo authInfo,
        DataQueryChannelParams queryParams,
        int maxQueueLength,
        IQueueWriter<Gardalor.ClientServer.RawProcessors.MediaFrame> inFramesQueueWriter,
        DataQueryCallback overloadController) {
        // The same queue is written by the worker and read by ProcessFramesAsync; maxQueueLength
        // caps its size.
        var queue = new AsyncRawHttpDataWorkerResultQueue(maxQueueLength);
        _resultQueue = queue;
        _dataWorker = new RawHttpDataWorker(authInfo, queryParams, queue);
        _authInfo = authInfo;
        _queryParams = queryParams;
        _inFramesQueueWriter = inFramesQueueWriter;
        _overloadController = overloadController;
        // Rate limiting is off only when rawh264 equals "True" ignoring case, so "true" or "TRUE"
        // turn it off, while null or any other value leaves it on.
        _isRateLimited = !string.Equals(queryParams.rawh264, bool.TrueString, StringComparison.OrdinalIgnoreCase);
    }

    public Guid ChannelId => _dataWorker.ChannelId;
    public bool IsEnabled => _dataWorker.IsArchive;
    public bool IsRateLimited => _isRateLimited;

    public void Start() {
        if (_isDisposed) {
            throw new ObjectDisposedException(nameof(DataWorkerFramesProcessor));
        }
        if (_isStarted) {
            return;
        }
        // The token source must exist before the loops launch, because ProcessFrames and
        // UpdateFrameRate read its Token when they are invoked.
        _cancellationTokenSource = new CancellationTokenSource();
        TaskLauncher.LaunchTask(ProcessFrames, "Error during processing worker frames");
        TaskLauncher.LaunchTask(UpdateFrameRate, "Exception during task execution");
        _dataWorker.Start();
        _isStarted = true;
    }

    public void Stop() {
        if (_isDisposed) {
            throw new ObjectDisposedException(nameof(DataWorkerFramesProcessor));
        }
        StopInternal();
    }

    public void Dispose() {
        if (_isDisposed) {
            return;
        }
        _isDisposed = true;
        StopInternal();
        _resultQueue.Dispose();
    }

    private void StopInternal() {
        if (!_isStarted) {
            return;
        }
        _isStarted = false;
        // Cancelling ends any pending Task.Delay or DequeueAsync wait in both loops with a
        // cancellation exception.
        _cancellationTokenSource.Cancel();
        _cancellationTokenSource.Dispose();
        _cancellationTokenSource = null;
        _dataWorker.Stop();
        // Frames that were buffered but not yet forwarded are dropped, so a later Start begins
        // with an empty queue.
        _resultQueue.Clear();
    }

    private async Task ProcessFramesAsync(CancellationToken cancellationToken) {
        while (!cancellationToken.IsCancellationRequested) {
            // Overload is checked on every pass before dequeuing. While status is critical,
            // channels that are not rate-limited poll every 100 ms, and their frames stay in the
            // result queue.
            bool mustWaitHighLoad = _overloadController.GetConnectionStatus() == ConnectionOverloadStatus.Critical;
            if (!IsRateLimited && mustWaitHighLoad) {
                await Task.Delay(100, cancellationToken);
                continue;
            }
            Gardalor.ClientServer.RawProcessors.MediaFrame workerResult = await _resultQueue.DequeueAsync(cancellationToken);

            // A null dequeue result is skipped, and the loop checks again.
            if (workerResult == null) {
                continue;
            }

            // Once the downstream writer is disposed, the loop ends and the frame just dequeued is
            // not forwarded.
            if (_inFramesQueueWriter.IsDisposed) {
                break;
            }
            _inFramesQueueWriter.Enqueue(workerResult);

            // Only a load factor above 1 gives positive freeSlots. At 25 fps the period is 40 ms,
            // so a load factor of 3 gives a pause of 2 × 40 = 80 ms. A load factor of 40 is capped
            // at 24 slots, giving 960 ms, so a pause never reaches one second.
            double freeSlots = _overloadController.GetQueuesLoadFactor() - 1d;
            if (IsRateLimited && workerResult.IsJpeg() && freeSlots > 0) {
                double period = 1000 / _frameRate;
                freeSlots = Math.Min(freeSlots, _frameRate - 1);
                await Task.Delay((int) Math.Round(period * freeSlots), cancellationToken);
                continue;
            }
        }
    }

    private async Task UpdateFrameRateAsync(CancellationToken cancellationToken) {
        while (!cancellationToken.IsCancellationRequested) {
            // This is the worker's average interval in milliseconds, and 1000 divided by it gives
            // frames per second, so 40 ms gives 25.
            double fps = _dataWorker.AverageFrameIntervalMs;

            // A zero interval keeps the previous rate instead of producing an infinite one.
            if (fps != 0) {
                _frameRate = 1000 / fps;
            }

            await Task.Delay(TimeSpan.FromSeconds(10), cancellationToken);
        }
    }

    private Task ProcessFrames() => ProcessFramesAsync(_cancellationTokenSource.Token);
    private Task UpdateFrameRate() => UpdateFrameRateAsync(_cancellationTokenSource.Token);
}
