/*
 * Forwards one subscriber's camera events from a real-time channel into a shared writer queue.
 * EndRecording attaches a bounded per-subscriber queue to the channel and launches a background
 * loop; the loop wraps each non-null dequeued CoreEvent with the subscriber id and enqueues it
 * onto the main writer. BeginRecording cancels that loop and detaches the queue. The _started flag
 * makes repeated calls to either method do nothing. Dispose releases the token source and the
 * local queue.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util.TaskUtility;
using CommonTools.DataQueue;

internal class CameraEventReceiverWorker : IDisposable, IRecordingSession
{
    private readonly Guid _subscriberId;
    private readonly RealTimeCameraChannel _realTimeCameraChannel;
    private readonly IQueueWriter<EventQueueItem> _mainQueueWriter;
    private readonly AsyncDataQueue<CoreEvent> _dataQueue;

    private CancellationTokenSource _cancellationTokenSource;
    private bool _disposed;
    private bool _started;

    public CameraEventReceiverWorker(Guid subscriberId, RealTimeCameraChannel realTimeCameraChannel, IQueueWriter<EventQueueItem> mainQueueWriter, int eventsQueueSize)
    {
        _subscriberId = subscriberId;
        _realTimeCameraChannel = realTimeCameraChannel;
        _mainQueueWriter = mainQueueWriter;
        // The bound comes from the caller; EventSubscriptionManager2 passes 1000 here.
        _dataQueue = new AsyncDataQueue<CoreEvent>(eventsQueueSize);
    }

    public void Dispose()
    {
        if (_disposed)
            return;
        _disposed = true;

        _cancellationTokenSource.Dispose();

        _dataQueue.Dispose();
    }

    public void EndRecording()
    {
        if (_disposed)
            throw new ObjectDisposedException("LocalCameraEventReceiverWorker");

        // A second call while running returns here, so the queue is attached and the loop launched
        // only once per start.
        if (_started)
            return;

        _started = true;

        _realTimeCameraChannel.AttachEventQueue(_subscriberId, _dataQueue);

        // A fresh source is created on every start because a source cancelled by BeginRecording
        // cannot be reset for reuse.
        _cancellationTokenSource = new CancellationTokenSource();
        TaskLauncher.LaunchTask(RunReceiveLoop, "Error during receive events in CameraEventReceiverWorker.");
    }

    public void BeginRecording()
    {
        if (_disposed)
            throw new ObjectDisposedException("LocalCameraEventReceiverWorker");

        if (!_started)
            return;

        // The loop observes this token both in its while condition and in DequeueAsync; the
        // channel stops feeding the queue right after.
        _cancellationTokenSource.Cancel();
        _realTimeCameraChannel.DetachEventQueue(_subscriberId);
        _started = false;
    }

    private async Task ReceiveEventsAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            CoreEvent coreEvent = await _dataQueue.DequeueAsync(cancellationToken);
            if (coreEvent == null)
                continue;

            // Once the main writer is disposed, the loop exits instead of enqueueing into it.
            if (_mainQueueWriter.IsDisposed)
                break;

            EventQueueItem item = new EventQueueItem(_subscriberId, coreEvent);

            // раньше были вопросы, если gateway (ChannelEventsNotifier), что сервер не успевал переваривать события тормозился сам ((
            // временная заглушка проблемы, удалил ожидание, так как от клиентов мы события читаем и так с потерями при необходимости
             _mainQueueWriter.Enqueue(item);
        }
    }

    private Task RunReceiveLoop()
    {
        // Reads the token of the source that EndRecording creates just before it launches this
        // method.
        return ReceiveEventsAsync(_cancellationTokenSource.Token);
    }
}
