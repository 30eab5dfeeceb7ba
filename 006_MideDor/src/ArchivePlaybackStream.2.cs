/*
 * Plays back a camera's stored archive from a requested start time. PrepareStream first finds the
 * fragment that holds the start time and asks the device for a playback position id. It then
 * connects through the base class and sends the speed command. RunPlayback hooks RtpDataReceived
 * onto the header channel, starts a keepalive thread and runs the channel until cancelled. Each
 * header's timestamp feeds UpdateCurrentTimeStamp, which advances the record clock by the scaled
 * delta and stamps each frame. Passing the last fragment's end throws EndOfArchiveException, which
 * RunPlayback turns into a normal finish. StopPlayback stops the keepalive thread, then sends the
 * stop command, then calls the base class.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.Frames;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Storage.Archive;
using Basic.Exceptions;
using Basic.Parsing.TransportLevel.Custom;

internal class ArchivePlaybackStream : AlarmProviderBase
{
    #region [Public properties vars]

    /// <summary>
    /// Returns the shared static array itself, so a caller that changes its elements changes what
    /// every caller sees.
    /// </summary>
    public static double[] PlaybackSpeeds => _playbackSpeeds;

    #endregion [Public properties vars]

    #region [Private readonluy static vars]

    /// <summary>
    /// One static client is shared by all instances for every vb.htm command.
    /// </summary>
    private static readonly CgiWebClient HttpResponseReader = new CgiWebClient();

    #endregion [Private readonluy static vars]

    #region [Private readonly dynamic vars]

    private readonly ArchivePlayTimeHelper<ArchiveFragment> _arcPlayTimeHelper;

    private readonly MobotixArchiveProvider _archiveProvider;

    /// <summary>
    /// Used twice: GetFastForwardType maps it to the device speed code, and UpdateCurrentTimeStamp
    /// scales each timestamp delta by it.
    /// </summary>
    private readonly double _speed;

    /// <summary>
    /// Its StartTime is set to the record clock when the archive runs out.
    /// </summary>
    private readonly ArchiveSubStreamParameters _archiveSubStreamParameters;

    #endregion [Private readonly dynamic vars]

    #region [Private static vars]

    /// <summary>
    /// GetFastForwardType maps 0.25, 0.5 and 4 to -2, -1 and 2; 1 and any other value map to 0.
    /// </summary>
    private static readonly double[] _playbackSpeeds = {0.25, 0.5, 1, 4};

    #endregion [Private static vars]

    #region [Private vars]

    private VideoFrameSource _arcRtpSession;

    /// <summary>
    /// Device playback position id from GetPBTime, reused by the GET request, the speed, stop and
    /// keepalive commands.
    /// </summary>
    private int _startPBTime;

    private List<ArchiveFragment> _fragments;

    /// <summary>
    /// Index of the fragment that holds _recordBasicTime; it only moves forward.
    /// </summary>
    private int _fragmentIndex;

    /// <summary>
    /// The start time of the record.
    /// </summary>
    private DateTime _recordBasicTime;

    private uint _currentRtpTimeStamp;

    private uint _oldRtpTimeStamp;

    private ThreadHelper _aliveTaskEx;

    #endregion [Private vars]

    /// <summary>
    /// This method is called when starting the source.
    /// </summary>
    protected override bool PrepareStream(CancellationToken ct)
    {
        var sTime = _arcPlayTimeHelper.GetActualStartTime();
        // Fragments must be loaded before GetFragmentIndex reads them; it throws
        // ArgumentOutOfRangeException when the start time is in no fragment.
        _fragments = _arcPlayTimeHelper.GetArchiveFragments();
        _fragmentIndex = GetFragmentIndex(sTime);
        _recordBasicTime = sTime;
        // _startPBTime is set before base.PrepareStream, and GetGetRequest builds its path from
        // it.
        _startPBTime = GetPBTime(sTime);
        var connectResult = base.PrepareStream(ct);
        if (!connectResult)
            return false;

        // The speed command is sent only after the base connection succeeds.
        SwitchSpeed();

        return true;
    }

    protected override void StopPlayback()
    {
        // Null-conditional because the keepalive thread exists only once RunPlayback has started
        // it.
        _aliveTaskEx?.Stop();
        SendStopPlayback();
        base.StopPlayback();
    }

    protected override string GetGetRequest()
    {
        // For example, a position id of 1234 gives "/playback?pbt=1234".
        return $"/playback?pbt={_startPBTime}";
    }

    protected override void RunPlayback(CancellationToken ct)
    {
        _arcRtpSession = new VideoFrameSource(ReferencedBytesFactory);
        _arcRtpSession.FrameReady += UpdateCurrentTimeStamp;

        var channel = ServiceLocator.Resolve<HeaderChannel>(Connection);
        // Delegate.Combine keeps any existing handler and appends RtpDataReceived after it, so
        // both receive each chunk.
        channel.SetDataHandler((ChunkHandler) Delegate.Combine(channel.GetDataHandler(),
            new ChunkHandler(RtpDataReceived)));

        var threadName =
            $"Milesight keepalive thread, Id = {Thread.CurrentThread.ManagedThreadId}, {Thread.CurrentThread.Name}";
        _aliveTaskEx = ThreadHelper.StartNew(SendKeepalive, threadName);

        try
        {
            channel.RunUntilCancellation<MilesightDataHeader>(ct);
        }
        catch (CustomParserException e)
        {
            // Other parser failures are rethrown; only the end of the archive ends playback
            // quietly.
            if (!(e.InnerException is EndOfArchiveException))
                throw;
            _archiveSubStreamParameters.StartTime = _recordBasicTime;
        }
    }

    protected override TransportPattern CreateStartInfo()
    {
        return new ActiPacketReader(Transport.GetStream(), null);
    }

    #region [Private Methods]

    private static int GetFastForwardType(double speed)
    {
        if (DoubleExtensions.IsApproximatelyEqual(speed, 0.25d))
            return -2;
        if (DoubleExtensions.IsApproximatelyEqual(speed, 0.5d))
            return -1;
        if (DoubleExtensions.IsApproximatelyEqual(speed, 4d))
            return 2;
        return 0;
    }

    private void RtpDataReceived(CustomHeaderBase rtpHeaderBase, ByteDataChunk rtpData)
    {
        var rtp = (MilesightDataHeader) rtpHeaderBase;
        var codec = rtp.Codec;
        // The timestamp is stored before the payload is passed on, so a frame completed by this
        // call is stamped from this header.
        _currentRtpTimeStamp = rtp.Timestamp;
        _arcRtpSession.OnRtpDataReceived(rtpData, true, codec);
    }

    /// <summary>
    ///  Calculates the play time position from the given time fragment.
    /// </summary>
    private int GetPBTime(DateTime time)
    {
        var localBeg = time.ToLocalTime();
        var szBuf = localBeg.ToString("yyyyMMddHHmmss");
        var cmd = $"/vb.htm?language=ie&PBCurTimePosHttp={szBuf}";
        var response = HttpRequestExecutor.ExecuteGetRequest(HttpResponseReader, ConParams, cmd);
        // Throws InvalidOperationException unless "OK " precedes the position field; a non-numeric
        // value fails in int.Parse.
        var pbTime = PlaybackPositionParser.ParsePlaybackInt(response);
        return pbTime;
    }

    /// <summary>
    /// Switch camera to playback by passing the identifier of palyback time and fast forward/rewind/normal type.
    /// </summary>
    private void SwitchSpeed()
    {
        var ffType = GetFastForwardType(_speed);
        // For example, speed 0.5 with position 1234 gives PBSpeed=-1&PBStateHttp=2:1234.
        var cmd =
            $"/vb.htm?language=ie&PBSpeed={ffType}&PBStateHttp=2:{_startPBTime}";
        HttpRequestExecutor.ExecuteGetRequest(HttpResponseReader, conParams, cmd);
    }

    /// <summary>
    /// Send stop playback command calling.
    /// </summary>
    private void SendStopPlayback()
    {
        var cmd = $"/vb.htm?language=ie&PBStateHttp=-1:{_startPBTime}";
        HttpRequestExecutor.ExecuteGetRequest(HttpResponseReader, ConParams, cmd);
    }

    private void UpdateCurrentTimeStamp(RawFrame obj)
    {
        // The subtraction is done in uint, so a timestamp that goes backwards wraps to a large
        // value and, like any gap over 1500, is replaced by 1.
        double diffTimeStamp = _currentRtpTimeStamp - _oldRtpTimeStamp;
        if (diffTimeStamp < 0 || diffTimeStamp > 1500)
            diffTimeStamp = 1;

        diffTimeStamp *= _speed;

        // The delta is taken as milliseconds and truncated: 40 at speed 4 adds 160 ms, and 1 at
        // speed 0.25 adds 0 ms.
        var span = new TimeSpan(0, 0, 0, 0, (int) diffTimeStamp);

        _recordBasicTime = _recordBasicTime.Add(span);
        _oldRtpTimeStamp = _currentRtpTimeStamp;
        obj.TimeStamp = _recordBasicTime;
        base.RawVideoFrameProcessed(obj);
        if (_recordBasicTime >= _fragments[_fragmentIndex].EndTime)
        {
            // The exception is raised from inside frame handling; RunPlayback catches it when it
            // arrives as the inner exception of a CustomParserException.
            if (_fragmentIndex == _fragments.Count - 1)
                throw new EndOfArchiveException(@"End of archive");
            var next = _fragments[++_fragmentIndex];
            if (_recordBasicTime < next.StartTime)
                _recordBasicTime = next.StartTime - span;
        }
    }

    private void SendKeepalive(WorkerContext context)
    {
        var ct = context.CancellationToken;
        var cmd =
            $"/vb.htm?language=ie&PBCurTimePosHttp={_startPBTime}";
        var pacer = new FramePacer2(3000);
        while (!ct.IsCancellationRequested)
        {
            try
            {
                // Each request waits on the pacer first; failures are logged and the loop goes on
                // until cancellation.
                pacer.Wait();
                HttpRequestExecutor.ExecuteGetRequest(HttpResponseReader, ConParams, cmd);
            }
            catch (Exception ex)
            {
                Logger.WriteExceptionInfo(ex, "Error while sending keepalive command.");
            }
        }
    }

    private int GetFragmentIndex(DateTime desiredTime)
    {
        // Ranges are inclusive at both ends, and when fragments overlap the earliest index wins.
        for (var i = 0; i < _fragments.Count; i++)
            if (desiredTime >= _fragments[i].StartTime && desiredTime <= _fragments[i].EndTime)
                return i;

        throw new ArgumentOutOfRangeException(
            $"Can not calculate fragment index. Desired time is out of all fragments: {desiredTime}");
    }

    #endregion [Private Methods]
}
