/*
 * Connects a stream of raw frames to a decoding server through shared memory and delivers the
 * decoded frames back to subscribers. Callers queue frames with EnqueueFrame. A background thread,
 * started by the constructor, reconciles the subscriber set with per-subscriber readers through a
 * connector, writes each queued frame through the RawFrameWriter the connector supplies, and then
 * drains decoded frames from the readers into each subscriber's listener. Subscribing happens
 * through Subscribe or GetStatistics, and disposing the returned object unsubscribes; both bump a
 * shared change counter that the thread polls. Read or write errors, and too long a stretch
 * without any decoded frame, reset the connection and pause one second. Dispose cancels the
 * thread, whose finally block tears everything down and raises Stopped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using CommonTools.DataQueue;

using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using QuabeTec.DecodingServer.ClientSide.DecodingClient.DecodedFramesReading;
using QuabeTec.DecodingServer.ClientSide.DecodingClient.RawFramesWriting;

internal class SharedMemoryFrameWriter : IQueueWriter<FrameRef>, IFrameDecodingSystem, IDisposable
{
    private readonly IMcLogger _logger;
    private readonly DependentFrameQueue _frameQueue;
    private readonly RotationModes _rotationMode;
    private readonly Guid _sourceId;
    private readonly ChannelStreamTypes _streamType;
    /// <summary>
    /// Replaced with a new instance on every ResetConnection.
    /// </summary>
    private BackgroundUpdatingOfSubscription _connector;
    private bool _isDisposed;
    private RawFrameWriter _rawFrameWriter;
    /// <summary>
    /// Bumped from any thread on subscribe and unsubscribe; the decoding thread zeroes it and
    /// reconciles.
    /// </summary>
    private int _subscribersChanged;
    private StreamTypeChangedHandler _subscriberRemoved;

    private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
    private readonly ManualResetEvent _firstSubscriberAdded = new ManualResetEvent(false);
    /// <summary>
    /// Plain Dictionary touched only by the decoding thread.
    /// </summary>
    private readonly Dictionary<IFrameSubscriber, DecodedFrameReader> _readers = new Dictionary<IFrameSubscriber, DecodedFrameReader>();
    /// <summary>
    /// Concurrent because caller threads and dispose callbacks add and remove entries while the
    /// decoding thread reads them.
    /// </summary>
    private readonly ConcurrentDictionary<IFrameSubscriber, SubscriberChannelPair> _subscribers = new ConcurrentDictionary<IFrameSubscriber, SubscriberChannelPair>();
    private bool _isFirstFrame = true;
    private readonly Stopwatch _idleStopwatch = new Stopwatch();
    /// <summary>
    /// Limit, twice ServerConstants.MediumTimeout, on time since the last decoded frame or reset
    /// before the connection is reset.
    /// </summary>
    private readonly double _maxIdleMillisec = ServerConstants.MediumTimeout.TotalMilliseconds * 2d;
    private Guid _instanceId = Guid.NewGuid();

    public event EventHandler Stopped;

    public SharedMemoryFrameWriter(ChannelStreamTypes streamType, Guid srcId, int maxRawFramesInQueue, RotationModes rotationMode)
    {
        if (srcId == Guid.Empty) throw new ArgumentException("srcId");

        _streamType = streamType;
        _sourceId = srcId;
        _rotationMode = rotationMode;
        _frameQueue = new DependentFrameQueue(maxRawFramesInQueue, 5000, false);
        _logger = ErrorLogger.GetLogger("SharedMemoryDecoding");
        _connector = new BackgroundUpdatingOfSubscription(_logger);
        // The thread runs until _cancellation is cancelled.
        new Thread(RunFrameDecoding)
        {
            IsBackground = true,
            Name = string.Format("RunFrameDecoding: {0:D}", _sourceId)
        }.Start();
    }

    /// <summary>
    /// Lock-free add: if another thread changes the field between the read and the CompareExchange,
    /// the loop retries with the newer value.
    /// </summary>
    public void AddSubscriberRemovedHandler(StreamTypeChangedHandler handler)
    {
        var current = _subscriberRemoved;
        StreamTypeChangedHandler original;
        do
        {
            original = current;
            var combined = (StreamTypeChangedHandler)Delegate.Combine(original, handler);
            current = Interlocked.CompareExchange(ref _subscriberRemoved, combined, original);
        }
        while (current != original);
    }

    public void RemoveSubscriberRemovedHandler(StreamTypeChangedHandler handler)
    {
        var current = _subscriberRemoved;
        StreamTypeChangedHandler original;
        do
        {
            original = current;
            var reduced = (StreamTypeChangedHandler)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref _subscriberRemoved, reduced, original);
        }
        while (current != original);
    }

    public Guid GetInstanceId()
    {
        return _instanceId;
    }

    // The decoding system's queue id and subscriber-removed event, in the form the interface declares them.
    Guid IFrameDecodingSystem.FrameQueueId => GetInstanceId();
    event StreamTypeChangedHandler IFrameDecodingSystem.SubscriberUnsubscribed { add { AddSubscriberRemovedHandler(value); } remove { RemoveSubscriberRemovedHandler(value); } }

    public void SetInstanceId(Guid instanceId)
    {
        _instanceId = instanceId;
    }

    bool IQueueWriter<FrameRef>.IsDisposed
    {
        get { return _isDisposed; }
    }

    private DataQueueBase<FrameRef> FrameQueue
    {
        get { return _frameQueue; }
    }

    public void EnqueueFrame(FrameRef frame)
    {
        if (_isFirstFrame)
        {
            _isFirstFrame = false;
            // Only the first call waits, for up to 30 ms, for a first subscriber before queuing.
            _firstSubscriberAdded.WaitOne(30);
        }
        FrameQueue.Enqueue(frame);
    }

    /// <summary>
    /// Returns the number of subscribers, not of queued frames.
    /// </summary>
    public int GetQueueSize()
    {
        return _subscribers.Count;
    }

    public DecodedAsyncDistributor Subscribe(IFrameSubscriber subscriber)
    {
        var limiter = new ConcurrentFrameLimiter(subscriber.SubscriberParams.MaxConcurrentUsedDecodedFrame);
        AddSubscriber(limiter, subscriber);
        return limiter;
    }

    public FrameDecoder GetStatistics(IFrameSubscriber subscriber)
    {
        var store = new DecodedFrameStore(subscriber.SubscriberParams.MaxConcurrentUsedDecodedFrame);
        AddSubscriber(store, subscriber);
        return store;
    }

    /// <summary>
    /// A second call does nothing. The null enqueued after clearing is skipped by the decoding
    /// loop.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        _isDisposed = true;
        _cancellation.Cancel();
        FrameQueue.Clear();
        FrameQueue.Enqueue(null);
    }

    void IQueueWriter<FrameRef>.Enqueue(FrameRef frame)
    {
        EnqueueFrame(frame);
    }

    private void AddSubscriber(DisposeNotifier notifier, IFrameSubscriber subscriber)
    {
        // Every notifier passed here must also implement IDecodedFrameListener, or the cast throws
        // InvalidCastException.
        var listener = (IDecodedFrameListener)notifier;
        var pair = new SubscriberChannelPair(subscriber, listener);
        if (!_subscribers.TryAdd(subscriber, pair))
            throw new ArgumentException("subscriber дублирование подписчика");
        if (_subscribers.Count == 1)
            _firstSubscriberAdded.Set();
        Interlocked.Increment(ref _subscribersChanged);
        // Runs when the subscriber's object is disposed; the removed event is raised even if the
        // entry was already gone.
        notifier.Disposed += () =>
        {
            SubscriberChannelPair removed;
            if (_subscribers.TryRemove(subscriber, out removed))
                Interlocked.Increment(ref _subscribersChanged);
            _subscriberRemoved?.Invoke(_streamType, subscriber.Id);
        };
    }

    private void RunFrameDecoding()
    {
        try
        {
            _idleStopwatch.Start();
            while (!_cancellation.IsCancellationRequested)
            {
                CheckReadTimeout();
                // Reconciles when subscribers changed, and also whenever there are no readers,
                // which is how a reset connection gets rebuilt.
                if (_subscribersChanged != 0 || _readers.Count == 0)
                {
                    // Zeroed before reconciling so a change made during UpdateConnection triggers
                    // another pass.
                    Interlocked.Exchange(ref _subscribersChanged, 0);
                    if (!UpdateConnection())
                    {
                        ResetConnection();
                        // WaitBeforeRetry throws OperationCanceledException if cancelled during
                        // the wait, which ends the loop.
                        WaitBeforeRetry();
                    }
                    if (_readers.Count == 0)
                    {
                        // Waits up to 100 ms, returning early on cancellation, instead of spinning
                        // while nothing is subscribed.
                        _cancellation.Token.WaitHandle.WaitOne(100);
                        continue;
                    }
                }
                // The frame is disposed after the write attempt; a null result, such as the
                // Dispose marker, is not written.
                using (var frame = FrameQueue.Dequeue(100))
                {
                    if (!ReferenceEquals(frame, null) && _rawFrameWriter != null)
                    {
                        try
                        {
                            _rawFrameWriter.WriteRawFrame(frame, _cancellation.Token);
                        }
                        catch (RawFrameWriterException ex)
                        {
                            _logger.LogInfoException(ex, "Ошибка при записи сырого кадра");
                            ResetConnection();
                            WaitBeforeRetry();
                        }
                    }
                }
                // Decoded output is drained after every write attempt, including when no frame
                // arrived.
                ReadDecodedFrames();
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.LogInfoException(ex, "Непредвиденная ошибка в потоке декодирования кадров");
        }
        finally
        {
            // Clearing subscribers first makes UpdateConnection treat every remaining reader as
            // one to remove.
            _subscribers.Clear();
            UpdateConnection();
            FrameQueue.Clear();
            _connector.Dispose();
            _idleStopwatch.Stop();
            Stopped?.Invoke(this, EventArgs.Empty);
        }
    }

    private void CheckReadTimeout()
    {
        // The stopwatch is restarted on each successful read and on each reset, so a reset is not
        // repeated on the very next pass.
        if (_idleStopwatch.ElapsedMilliseconds > _maxIdleMillisec)
        {
            _logger.LogInfo("Ошибка при чтении продекодированного кадра - слишко долго не удавалось ничего прочесть. Пытаемся начать читать заново.");
            ResetConnection();
            WaitBeforeRetry();
        }
    }

    private void ReadDecodedFrames()
    {
        // Reads at most one frame per reader per pass and repeats until a full pass reads nothing,
        // so readers are served in turn.
        bool anyFrameRead;
        do
        {
            anyFrameRead = false;
            foreach (var pair in _readers)
            {
                try
                {
                    DecodedFrameReadingResult readResult;
                    if (pair.Value.TryReadFrame(out readResult))
                    {
                        _idleStopwatch.Restart();
                        anyFrameRead = true;
                        // The decoded frame is disposed as soon as OnFrameDecoded returns.
                        using (readResult.Frame)
                        {
                            SubscriberChannelPair channelPair;
                            // The subscriber may have unsubscribed since its reader was created;
                            // its frame is then dropped.
                            if (_subscribers.TryGetValue(pair.Key, out channelPair))
                                channelPair.Listener.OnFrameDecoded(readResult.Status, readResult.Frame);
                        }
                    }
                }
                catch (DecodedFrameReaderException ex) when (ExceptionFilters.IsCausedBy(ex, typeof(TimeoutException)))
                {
                }
                catch (DecodedFrameReaderException ex)
                {
                    _logger.LogInfoException(ex, "Ошибка при чтении продекодированного кадра, идентификатор подписчика " + pair.Key.Id);
                    ResetConnection();
                    WaitBeforeRetry();
                    // ResetConnection cleared _readers, which is being enumerated, so going on
                    // with the foreach would throw InvalidOperationException.
                    return;
                }
            }
        }
        while (anyFrameRead);
    }

    /// <summary>
    /// Adds channels for new subscribers first and takes the writer connection and readers the
    /// connector returns, then removes channels of departed subscribers. It returns false if adding
    /// fails, otherwise the result of removal.
    /// </summary>
    private bool UpdateConnection()
    {
        AddSubscribersResult result;
        var channels = GetChannelsToAdd();
        if (!_connector.TryAddSubscribers(channels, out result))
            return false;

        _rawFrameWriter = result.Connection;
        foreach (var pair in result.Buffers)
            _readers.Add(pair.Key, pair.Value);

        channels = GetChannelsToRemove();
        var removed = _connector.TryRemoveSubscribers(channels);
        foreach (var channel in channels)
        {
            // Readers are closed and dropped even when TryRemoveSubscribers reports failure; the
            // false result makes the caller reset.
            _readers[channel.DecodingSubscriber].Close();
            _readers.Remove(channel.DecodingSubscriber);
        }
        return removed;
    }

    private List<DecodingChannel> GetChannelsToAdd()
    {
        var channels = new List<DecodingChannel>();
        foreach (var pair in _subscribers)
        {
            if (!_readers.ContainsKey(pair.Key))
                channels.Add(new DecodingChannel(_streamType, _sourceId, _rotationMode, pair.Value.Subscriber));
        }
        return channels;
    }

    private List<DecodingChannel> GetChannelsToRemove()
    {
        var channels = new List<DecodingChannel>();
        foreach (var pair in _readers)
        {
            if (!_subscribers.ContainsKey(pair.Key))
                channels.Add(new DecodingChannel(_streamType, _sourceId, _rotationMode, pair.Key));
        }
        return channels;
    }

    /// <summary>
    /// Closes every reader and replaces the connector, so the next loop pass rebuilds all channels
    /// from _subscribers.
    /// </summary>
    private void ResetConnection()
    {
        _logger.LogInfo(string.Format("Сброс подключения к серверу декодирования, канал с идентификатором {0}", _sourceId));
        foreach (var reader in _readers.Values)
            reader.Close();
        _readers.Clear();
        _connector.Dispose();
        _connector = new BackgroundUpdatingOfSubscription(_logger);
        _idleStopwatch.Restart();
    }

    private void WaitBeforeRetry()
    {
        // WaitOne returns true only if cancellation is signalled within the second; the exception
        // lets RunFrameDecoding exit through its cancellation handler.
        if (_cancellation.Token.WaitHandle.WaitOne(1000))
            throw new OperationCanceledException();
    }
}
