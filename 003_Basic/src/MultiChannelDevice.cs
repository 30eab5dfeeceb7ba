/*
 * Shares one device connection among several channels and runs every channel connect and
 * disconnect on a single worker thread fed from a request queue. The first OpenChannel call
 * initializes the device and starts the worker, while other callers wait for initializedEvent. A
 * connect blocks its caller until the worker signals, but a disconnect is only queued. When the
 * last channel is removed, the worker stops processing, signals all pending requests with a null
 * channel and resets the state, so the next OpenChannel initializes again. syncRoot guards
 * isInitialized and the channel list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;
using Basic.Device.MultiChanneling;
using Basic.Queues;

public abstract class MultiChannelDevice
{
    /// <summary>
    /// Used both as the worker's dequeue wait and as the wait when draining pending requests during
    /// a stop.
    /// </summary>
    private const int RequestTimeoutMs = 1000;

    private bool isInitialized;
    protected ConnectionParameters ConParams;
    protected SubStreamParameters SubParams;
    private readonly ManualResetEvent initializedEvent;
    /// <summary>
    /// Starts set so the first Initialize does not wait; StopProcessing resets it while cleaning up
    /// and sets it again when done.
    /// </summary>
    private readonly ManualResetEvent stoppedEvent;
    private WorkerThread requestThread;
    /// <summary>
    /// Holds only channels whose connect request the worker has run; guarded by syncRoot.
    /// </summary>
    protected List<ChannelConfig> channels;
    protected object syncRoot = new object();
    private readonly DataQueue<ChannelRequestWaiter> channelRequests = new DataQueue<ChannelRequestWaiter>(64, false, false);

    protected abstract void OnConnectChannel(ChannelConfig channel);
    protected abstract void OnDisconnectChannel(ChannelConfig channel);
    protected abstract void OnInitialize();
    protected abstract void OnStopped();

    protected MultiChannelDevice()
    {
        isInitialized = false;
        channels = new List<ChannelConfig>();
        initializedEvent = new ManualResetEvent(false);
        stoppedEvent = new ManualResetEvent(true);
    }

    public ChannelConfig OpenChannel(
        int channelIndex,
        ConnectionParameters channelConParams,
        SubStreamParameters channelSubParams,
        ArchiveSubStreamParameters channelArchiveSubParams = null)
    {
        bool shouldInitialize = false;

        // Only the caller that flips the flag runs Initialize; concurrent callers go straight to
        // waiting on initializedEvent.
        lock (this.syncRoot)
        {
            if (!this.isInitialized)
            {
                this.isInitialized = true;
                shouldInitialize = true;
            }
        }

        if (shouldInitialize)
        {
            Initialize(channelConParams, channelSubParams);
        }

        // Waits up to 15 seconds for whichever thread is initializing; the initializing thread
        // itself passes at once because Initialize sets the event before returning.
        if (!initializedEvent.WaitOne(15000))
        {
            throw new SubStreamException(string.Format("Канал с индексом {0} не дождался инициализации", channelIndex));
        }

        // Checks again because a stop may have cleared the flag after the event was observed.
        lock (this.syncRoot)
        {
            if (!this.isInitialized)
            {
                throw new SubStreamException(string.Format("Канал с индексом {0} не инициализирован", channelIndex));
            }
        }

        try
        {
            lock (this.syncRoot)
            {
                // An index that is already open returns the existing channel, and no new connect
                // request is queued.
                var ch = channels.Find(item => item.Index == channelIndex);
                if (ch != null)
                {
                    return ch;
                }
            }

            var channel = this.CreateDeviceChannel(channelIndex, channelConParams, channelSubParams, channelArchiveSubParams);

            var channelRequest = new ChannelRequestWaiter(ChannelRequestType.Connect, channel);
            channelRequests.Enqueue(channelRequest);

            // Blocks until the worker signals after OnConnectChannel, or until StopProcessing
            // signals the request with its Channel set to null while draining the queue.
            channelRequest.WaitForSignal();
            if (!channelRequest.WaitSucceeded)
            {
                throw new SubStreamException(string.Format("Не удалось подключить канал Index: {0} F52DC42C-36E1-4076-A86B-097652F5AEF8", channelIndex));
            }

            return channel;
        }
        catch (Exception)
        {
            // Queues a disconnect only if the index is already in the channel list; a channel
            // whose connect never completed is not there, so this then does nothing.
            this.CloseChannel(channelIndex);
            throw;
        }
    }

    public void CloseChannel(int channelIndex)
    {
        ChannelConfig channel;
        lock (syncRoot)
        {
            channel = this.channels.Find(item => item.Index == channelIndex);
        }

        if (channel == null)
        {
            return;
        }

        // The disconnect runs later on the worker thread, and the caller does not wait for it.
        ChannelRequestWaiter channelRequest = new ChannelRequestWaiter(ChannelRequestType.Disconnect, channel);
        this.channelRequests.Enqueue(channelRequest);
    }

    /// <summary>
    /// Subclasses can override this to return their own ChannelConfig type.
    /// </summary>
    protected virtual ChannelConfig CreateDeviceChannel(
        int channelIndex,
        ConnectionParameters channelConParams,
        SubStreamParameters channelSubParams,
        ArchiveSubStreamParameters channelArchiveSubParams)
    {
        return new ChannelConfig(channelIndex, channelConParams, channelSubParams, channelArchiveSubParams);
    }

    private void Initialize(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        try
        {
            // Waits up to 15 seconds for a previous stop to finish its cleanup.
            stoppedEvent.WaitOne(15000);

            // The parameters of the channel that triggers initialization become the device-wide
            // ones.
            ConParams = conParams;
            SubParams = subParams;
            this.OnInitialize();

            // A worker left from an earlier cycle is stopped before a new one is started.
            if (requestThread != null)
            {
                requestThread.Stop();
                requestThread = null;
            }

            if (requestThread == null)
            {
                requestThread = WorkerThread.Start(this.ProcessRequests);
            }

            lock (this.syncRoot)
            {
                // The list is cleared and the event set under the lock, so waiting callers find an
                // empty list once they pass.
                channels.Clear();
                initializedEvent.Set();
            }
        }
        catch (Exception)
        {
            // Resets the state so a later OpenChannel can try initializing again; callers already
            // waiting never see the event set and fail after their timeout.
            StopProcessing();
            throw;
        }
    }

    private void StopProcessing()
    {
        try
        {
            // Resetting this makes a concurrent Initialize wait until the cleanup below has
            // finished.
            stoppedEvent.Reset();

            this.OnStopped();
        }
        finally
        {
            lock (this.syncRoot)
            {
                // Pending requests are drained and signalled with a null Channel, so callers
                // blocked in WaitForSignal return instead of waiting for a worker that is
                // stopping.
                var lostRequests = this.channelRequests.DequeueAll(RequestTimeoutMs);
                if (lostRequests != null)
                {
                    foreach (var channelRequest in lostRequests)
                    {
                        channelRequest.Channel = null;
                        channelRequest.Signal();
                    }
                }
                this.channelRequests.Clear();

                this.isInitialized = false;
                initializedEvent.Reset();
                stoppedEvent.Set();

                // When reached from ExecuteRequest this is the worker's own thread, and the
                // stopProcessing flag set there also ends its loop.
                if (requestThread != null)
                {
                    requestThread.Stop();
                }
            }
        }
    }

    private void ProcessRequests(ThreadContext context)
    {
        try
        {
            bool stopProcessing = false;
            var cancellationToken = context.Token;

            // The loop ends on the stop flag from a final disconnect or on cancellation; the
            // one-second dequeue timeout lets it check both even when the queue is idle.
            while (!stopProcessing && !cancellationToken.IsCancellationRequested)
            {
                var channelRequest = channelRequests.Dequeue(RequestTimeoutMs);
                if (channelRequest != null)
                {
                    try
                    {
                        ExecuteRequest(channelRequest, out stopProcessing);
                    }
                    catch (Exception ex)
                    {
                        // A failing request is logged, and the loop goes on with the next one.
                        LogFacade.LogExceptionMessage(
                            ex,
                            string.Format("Ошибка при выполнении запроса типа {0} канала {1} тип потока {2}",
                                channelRequest.RequestType,
                                channelRequest.Channel.Index,
                                channelRequest.Channel.SubStreamParameters.StreamType));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, "Ошибка в процессе обработки запросов каналов");
        }
    }

    private void ExecuteRequest(ChannelRequestWaiter request, out bool stopProcessing)
    {
        stopProcessing = false;

        switch (request.RequestType)
        {
            case ChannelRequestType.Connect:
                this.OnConnectChannel(request.Channel);
                // The caller in OpenChannel is released first, and the channel is added to the
                // list right after.
                request.Signal();
                lock (syncRoot)
                {
                    channels.Add(request.Channel);
                }
                break;

            case ChannelRequestType.Disconnect:
                try
                {
                    this.OnDisconnectChannel(request.Channel);
                }
                finally
                {
                    // Runs even if OnDisconnectChannel throws, so the channel is always removed.
                    // With two channels open, closing one leaves a count of 1 and the device stays
                    // up; closing the second gives 0 and stops processing.
                    bool noChannelsLeft = false;
                    lock (syncRoot)
                    {
                        this.channels.Remove(request.Channel);
                        if (this.channels.Count == 0)
                        {
                            noChannelsLeft = true;
                        }
                    }

                    if (noChannelsLeft)
                    {
                        stopProcessing = true;
                        StopProcessing();
                    }
                }
                break;

            default:
                break;
        }
    }
}
