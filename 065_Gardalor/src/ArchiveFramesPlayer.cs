/*
 * Plays archive frames across consecutive stored intervals. Start finds the interval for the
 * requested time, clamps the time into it and opens a receiver through ChangePlayer. Every frame
 * from that receiver passes through OnNewFrame. When a frame's timestamp passes the current
 * interval's edge in the playback direction, the receiver is stopped and the next or previous
 * interval is opened from its near edge. When no interval remains, a FrameEnd message is sent and
 * playback stops.
 */
using System;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Config;

internal class ArchiveFramesPlayer
{
    private readonly IArchiveIntervalsStorage _archiveIntervalsStorage;
    private readonly User _user;
    private readonly ServerUrls _forcesServerUrls;
    private readonly int _maxBufferedVideoFrames;
    private readonly IRtspReaderFabric framesReceiverFabric;
    private ArchiveParamsFactory _receiverInfo;
    private ArchiveFramesReceiverParams _request;
    private RequestInfo _info;
    private FramesReceiverBase _framesReceiver;

    public ArchiveFramesPlayer(IRtspReaderFabric framesReceiverFabric, IArchiveIntervalsStorage archiveIntervalsStorage,
        User user, ServerUrls forcesServerUrls, int maxBufferedVideoFrames)
    {
        this.framesReceiverFabric = framesReceiverFabric;
        this._archiveIntervalsStorage = archiveIntervalsStorage;
        this._user = user;
        this._forcesServerUrls = forcesServerUrls;
        this._maxBufferedVideoFrames = maxBufferedVideoFrames;
    }

    /// <summary>
    /// Must run before any frame arrives, because OnNewFrame and CheckTimestamp read _receiverInfo,
    /// _request and _info, which are set here.
    /// </summary>
    public void Start(ArchiveFramesReceiverParams request)
    {
        _receiverInfo = new ArchiveParamsFactory(request);
        _request = request;
        DateTime requestTime = request.VideoLink.timestmp;

        _info = _archiveIntervalsStorage.FindInterval(requestTime);
        
        DateTime internalRequestTime = _receiverInfo.ClampToRange(_info, requestTime);
        ChangePlayer(_info, internalRequestTime);
    }

    public event Action<FrameBatchMessage> FrameReceived;

    public void Stop()
    {
        if (_framesReceiver != null)
            _framesReceiver.Stop();
        // Clearing the event detaches every subscriber, so frames delivered after Stop reach no
        // one.
        FrameReceived = null;
    }


    private FrameBatchMessage AttachChannel(FrameBatchMessage frameBox)
    {
        return _receiverInfo.AttachChannel(frameBox);
    }

    /// <summary>
    /// True means "leave this interval". A null box or a missing PacketInfo counts the same as
    /// crossing the edge. For example, in forward playback of an interval ending at 10:05, a frame
    /// at 10:05:01 triggers the switch and is itself not forwarded.
    /// </summary>
    private bool CheckTimestamp(FrameBatchMessage frameBox)
    {
        if (frameBox == null)
            return true;

        if (frameBox.PacketInfo == null)
            return true;

        var timestamp = frameBox.PacketInfo.timestmp;


        return (timestamp > _info.GetToTimeUtc() && _request.IsForward) ||
               (timestamp < _info.GetFromTimeUtc() && !_request.IsForward);
    }

    private bool NextInterval()
    {
        if (_framesReceiver != null)
            _framesReceiver.Stop();

        var info = _request.IsForward ? _archiveIntervalsStorage.NextInterval(_info)
            : _archiveIntervalsStorage.PrevInterval(_info);
        if (info == null) return false;

        _info = info;
        // Forward playback resumes at the new interval's start, and backward playback at its end.
        var time = _request.IsForward ? info.GetFromTimeUtc() : info.GetToTimeUtc();
        ChangePlayer(info, time);

        return true;
    }

    private void ChangePlayer(RequestInfo info, DateTime requestTime)
    {
        // Each new receiver gets a fresh wrapper bound to OnNewFrame, so frames from every
        // interval go through the same boundary check.
        FrameCallbackBase callback = new FrameCallbackWrapper(OnNewFrame);
        var request = _receiverInfo.CutInterval(info, requestTime);
        _framesReceiver = framesReceiverFabric.GetFramesReceiver(request, callback, _maxBufferedVideoFrames, _user, _forcesServerUrls);
        _framesReceiver.Start();
    }

    private void OnNewFrame(FrameBatchMessage frameBox)
    {
        if (CheckTimestamp(frameBox))
        {
            if (!NextInterval())
            {
                // The end marker is sent before Stop clears FrameReceived; in the reverse order no
                // subscriber would receive it.
                var endFrame = new FrameBatchMessage(_request.SessionId, FrameTypes.FrameEnd, null, null, true);
                Cycled(endFrame);
                Stop();
            }
            return;
        }

        Cycled(frameBox);
    }

    private void Cycled(FrameBatchMessage frameBox)
    {
        // Copying the delegate to a local means that clearing the event between the null check and
        // the call cannot cause a null invocation.
        Action<FrameBatchMessage> newFrame = FrameReceived;
        FrameBatchMessage correctedFrameBox = AttachChannel(frameBox);
        if (newFrame != null)
            newFrame(correctedFrameBox);
    }
}
