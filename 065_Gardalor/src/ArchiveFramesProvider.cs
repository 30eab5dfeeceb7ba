/*
 * Plays archived frames across consecutive archive intervals and hands each frame, retagged, to
 * FrameReceived subscribers. Start finds the interval holding the requested time, clamps the time
 * into it and launches a receiver. Each frame from that receiver passes through OnReceiveFrame,
 * which either forwards it or, when the frame lies past the interval in the play direction, stops
 * the receiver and starts one on the next or previous interval. When no further interval exists, a
 * StreamEnd message is sent and the provider stops. syncRoot guards isStopped and the current
 * receiver so that Stop and interval switching do not race.
 */
using System;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

internal class ArchiveFramesProvider
{
    private readonly ArchiveFramesReceiverFabric framesReceiverFabric;
    private readonly ArchiveIntervalsStorage archiveIntervalsStorage;
    private readonly User user;
    private readonly string forcesServerUrl;
    private readonly int maxBufferedVideoFrames;

    private ArchiveRequestBuilder requestRangeChanger;

    private ArchiveFramesReceiverParams requestParams;

    /// <summary>
    /// The interval currently being played. It is replaced on every switch and read by
    /// IsTimeShifted to detect frames that have left it.
    /// </summary>
    private ArchiveInterval curDtStamp;

    private ArchiveFramesReceiverBase framesReceiver;

    private readonly object syncRoot = new object();

    private bool isStopped;

    public event Action<ArchiveFramesMessage> FrameReceived;

    public ArchiveFramesProvider(
        ArchiveFramesReceiverFabric framesReceiverFabric,
        ArchiveIntervalsStorage archiveIntervalsStorage,
        User user,
        string forcesServerUrl,
        int maxBufferedVideoFrames)
    {
        this.framesReceiverFabric = framesReceiverFabric;
        this.archiveIntervalsStorage = archiveIntervalsStorage;
        this.user = user;
        this.forcesServerUrl = forcesServerUrl;
        this.maxBufferedVideoFrames = maxBufferedVideoFrames;
    }

    public void Start(ArchiveFramesReceiverParams requestParams)
    {
        // Start must run before any frame arrives, because every callback uses the builder and
        // parameters set here.
        this.requestRangeChanger = new ArchiveRequestBuilder(requestParams);        
        this.requestParams = requestParams;

        lock (syncRoot)
        {
            isStopped = false;
        }

        var requestTimestamp = this.requestParams.VideoLink.timestmp;

        curDtStamp = archiveIntervalsStorage.GetDtStamp(requestTimestamp);

        // A requested time outside the interval moves to its nearer edge, which also selects an
        // edge search type when the request is built.
        var clampedTime = this.requestRangeChanger.ClampToRange(curDtStamp, requestTimestamp);

        StartFrameUnloading(curDtStamp, clampedTime);
    }

    public void Stop()
    {
        // The receiver is captured under the lock but stopped outside it, so its Stop call does
        // not run while syncRoot is held.
        ArchiveFramesReceiverBase receiverToStop;
        lock (syncRoot)
        {
            isStopped = true;
            receiverToStop = framesReceiver;
        }

        if (receiverToStop != null)
        {
            receiverToStop.Stop();
        }

        // Clearing the event drops all subscribers, but a notification already in progress still
        // completes through its local copy.
        FrameReceived = null;
    }

    private ArchiveFramesMessage ProcessFrame(ArchiveFramesMessage frame)
    {
        return requestRangeChanger.PrepareFrame(frame);
    }

    private bool IsTimeShifted(ArchiveFramesMessage frame)
    {
        // A missing frame or first video stamp is treated like a frame past the interval and
        // triggers a switch.
        if (frame == null) return true;
        if (frame.veryFirstVideoStamp == null) return true;

        var frameTimestamp = frame.veryFirstVideoStamp.timestmp;

        return (frameTimestamp > curDtStamp.GetMaxTimeUtc() && requestParams.IsForward) ||
               (frameTimestamp < curDtStamp.GetMinTimeUtc() && !requestParams.IsForward);
    }

    private bool TryMoveToNextDtStamp()
    {
        // The current receiver is stopped before the next one is created.
        if (framesReceiver != null) framesReceiver.Stop();

        var toStamp = requestParams.IsForward ?
            archiveIntervalsStorage.GetNextDtStamp(curDtStamp) :
            archiveIntervalsStorage.GetPrevDtStamp(curDtStamp);

        if (toStamp == null) return false;

        curDtStamp = toStamp;

        // Playback enters the new interval at the edge it is approached from: its start going
        // forward and its end going backward. The request then uses the matching edge search type.
        var clampTime = requestParams.IsForward ? curDtStamp.GetMinTimeUtc() : curDtStamp.GetMaxTimeUtc();

        StartFrameUnloading(curDtStamp, clampTime);

        return true;
    }

    private void StartFrameUnloading(ArchiveInterval curStamp, DateTime clampedTimestamp)
    {
        FrameCallback onReceiveFrame = new FrameCallbackWrapper(new Action<ArchiveFramesMessage>(OnReceiveFrame));

        var nextRequestParams = requestRangeChanger.GetNextRequestParams(
            curStamp,
            clampedTimestamp);

        var receiver = framesReceiverFabric.GetFramesReceiver(
            nextRequestParams,
            onReceiveFrame,
            maxBufferedVideoFrames,
            user,
            forcesServerUrl
            );

        lock (syncRoot)
        {
            // Checked under the lock, so a Stop that arrives while the new receiver is being built
            // keeps that receiver from being run or stored.
            if (isStopped) return;

            framesReceiver = receiver;
            framesReceiver.Run();
        }
    }

    private void OnReceiveFrame(ArchiveFramesMessage frame)
    {
        if (IsTimeShifted(frame))
        {
            if (!TryMoveToNextDtStamp())
            {
                NotifyReceiveFrame(new ArchiveFramesMessage(requestParams.SessionId, FrameTypes.StreamEnd, null, null, true));
                Stop();
            }
        }
        else
        {
            NotifyReceiveFrame(frame);
        }
    }

    private void NotifyReceiveFrame(ArchiveFramesMessage frame)
    {
        // Copying the delegate first means a concurrent Stop, which nulls the event, cannot cause
        // a null invocation here.
        var notifier = FrameReceived;

        var processedFrame = ProcessFrame(frame);

        if (notifier != null)
            notifier(processedFrame);
    }
}
