/*
 * Buffers events raised by an OnvifEventListener in a DataQueue and hands them out in batches to
 * an asynchronous reader. Create attaches the handler and then subscribes the listener. Dispose
 * cancels any pending wait, unsubscribes, detaches the handler and disposes the queue, in that
 * order. TakeBatchAsync drains up to the requested count when data is already queued; otherwise it
 * waits for a single event or the timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Util;
using CommonTools.DataQueue;

internal class EventQueue : IDisposable
{
    private readonly OnvifEventListener _eventListener;
    private readonly DataQueue<ChannelEvent> _queue = new DataQueue<ChannelEvent>(500, false, false);
    private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

    /// <summary>
    /// Private so that every instance is built by Create, which also starts listening.
    /// </summary>
    private EventQueue(OnvifEventListener c)
    {
        _eventListener = c;
        _eventListener.OnvifEventReceived += OnEventReceived;
    }

    public static EventQueue Create(OnvifEventListener c)
    {
        EventQueue eventQueue = new EventQueue(c);
        eventQueue.StartListening();
        return eventQueue;
    }

    public void Dispose()
    {
        // Cancelling first makes a pending WaitForItemAsync return null before the queue beneath
        // it is disposed.
        _cancellation.Cancel();
        _eventListener.Unsubscribe();
        _eventListener.OnvifEventReceived -= OnEventReceived;
        _queue.Dispose();
    }

    public async Task<IEnumerable<ChannelEvent>> TakeBatchAsync(int count, TimeSpan timeout)
    {
        // Non-blocking first attempt to fill messages array.
        if ( TryTakeAvailable(count, out IEnumerable<ChannelEvent> available) )
            return available;

        // On this path at most one event is returned, whatever count was requested.
        ChannelEvent message;
        // Wait for first new element or timeout.
        if ( await WaitForItemAsync(timeout) is ChannelEvent received )
            message = received;
        else // No new data, return whatever we have.
            message = null;
        // If 'message' is null it's not an error. It indicates timeout.
        return message != null ? new[] {message} : Array.Empty<ChannelEvent>();
    }

    private void StartListening()
    {
        _eventListener.Subscribe();
    }

    private void OnEventReceived(object sender, OnvifEventReceivedEventArgs e)
    {
        _queue.Enqueue(e.OnvifEvent);
    }

    /// <summary>
    /// Returns true whenever HasData was set, even if Dequeue yields null at once and the batch is
    /// empty; a count of zero also gives an empty batch.
    /// </summary>
    private bool TryTakeAvailable(int count, out IEnumerable<ChannelEvent> items)
    {
        if ( !_queue.HasData )
        {
            items = null;
            return false;
        }
        List<ChannelEvent> batch = new List<ChannelEvent>();
        while ( batch.Count < count )
        {
            ChannelEvent item = _queue.Dequeue();
            if ( item == null )
                break;
            batch.Add(item);
        }
        items = batch;
        return true;
    }

    private async Task<ChannelEvent> WaitForItemAsync(TimeSpan timeout)
    {
        // A null wait handle is taken as nothing to wait on, so the null item is returned
        // immediately.
        ChannelEvent item = _queue.Dequeue(out WaitHandle waitHandle);
        if ( item != null || waitHandle == null )
            return item;
        try
        {
            // The cast truncates the timeout, so 1.9 ms becomes a 1 ms wait.
            int timeoutMilliseconds = (int) timeout.TotalMilliseconds;
            // When the handle is signalled the queue is read again without a handle; cancellation
            // is caught below and ends as null, the same as a timeout.
            if ( await waitHandle.WaitOneAsync(timeoutMilliseconds, _cancellation.Token) )
                return _queue.Dequeue();
        }
        catch ( OperationCanceledException )
        {
        }
        return null;
    }
}
