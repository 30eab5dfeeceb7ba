/*
 * Plays a span of a camera's archive over HTTP. It asks the camera for a playback state value at
 * the start time, opens the stream at a path carrying that value, and sends a speed and start
 * command. While the stream runs, a worker thread keeps the session alive. Incoming packets are
 * split by header and their data go to a frame source. Each produced frame is stamped with a clock
 * advanced by camera timestamp deltas, and that clock walks across the archive fragment list until
 * the last fragment ends.
 */
using System.Collections.Generic;
using System;
using System.Threading;
using Basic.Data;
using Basic.Device.Storage.Archive;
using Basic.Exceptions;
using Basic.Parsing.TransportLevel.Custom;
using Gardalor.Frames;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

class ArchivePlaybackStream3 : HttpStreamFrameProvider
{
    static readonly CgiWebClient _cgiCommandExecutor = new CgiWebClient();

    readonly ArchivePlayTimeHelper<ArchiveFragment> _archivePlayTimeHelper;
    readonly AppLogger _appLogger;
    readonly double _optStreamPositionMultiplyCoef;

    readonly ArchiveSubStreamParameters _archiveSubStreamParameters;

    readonly static double[] _rateList = { 0.25, 0.5, 1, 4 };

    VideoFrameSource _parser = null;

    /// <summary>
    /// State value returned by the camera for the start time; the request path and every later
    /// command carry it, so it must be set before the base stream opens.
    /// </summary>
    int _stateValueForControl;
    List<ArchiveFragment> _archiveFragments = null;
    int _currentFragmentIndex;
    DateTime _currentFragmentTime;
    /// <summary>
    /// Camera timestamps of the latest and previous packet; their difference advances
    /// _currentFragmentTime.
    /// </summary>
    uint _currentPacketTime = 0;
    uint _prevPacketTime = 0;
    WorkerThread _keepAliveThread = null;

    public ArchivePlaybackStream3(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    public static double[] PlaybackSpeeds
    {
        get { return _rateList; }
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        DateTime startTime = _archivePlayTimeHelper.GetActualStartTime();
        _archiveFragments = _archivePlayTimeHelper.GetArchiveFragments();

        // Throws ArgumentOutOfRangeException when the start time lies outside every fragment,
        // before any request reaches the camera.
        _currentFragmentIndex = CalculateFragmentIndex(startTime);
        _currentFragmentTime = startTime;

        _stateValueForControl = GetPlaybackStateValue(startTime);

        SetServerAndPort(80);
        ContentBase = $"http://{ipAddress}:{port}{GetRequestPath()}";
        if (!base.OpenStream(cancellationToken))
            return false;

        // Sent only after the base stream has opened; a failed open returns false without it.
        SendControlCommand();
        return true;
    }

    protected override void ClearSources()
    {
        // Stops the keepalive thread, then tells the camera to end the playback session, then
        // releases the base sources.
        _keepAliveThread?.Stop();
        StopStream();
        base.ClearSources();
    }

    string GetRequestPath()
    {
        return string.Format("/playback?pbt={0}", _stateValueForControl);
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        _parser = new VideoFrameSource(memoryManager);

        _parser.FrameReceived += OnVideoPacketArrived;

        SingleParser headerBinding = new SingleParser(); ((IParser)headerBinding).InitializeParameters(frameSource);
        headerBinding.PacketHandler += HandleMilesightVideoPacket;

        var message = $"Milesight keepalive thread, Id = {Thread.CurrentThread.ManagedThreadId}, {Thread.CurrentThread.Name}";
        _keepAliveThread = WorkerThread.Start(SendKeepAlivePacket, message);

        try
        {
            // Blocks until cancelled or until the archive ends; the EndOfArchiveException raised
            // in OnVideoPacketArrived reaches here wrapped in CustomParserException.
            headerBinding.ProcessPackets<MilesightDataHeader>(token);
        }
        catch (CustomParserException exception) when (exception.InnerException is EndOfArchiveException)
        {
            // Records the time reached as the sub-stream start time before returning.
            _archiveSubStreamParameters.StartTime = _currentFragmentTime;

            return;
        }
    }

    protected override ParserParameters CreateRtpParser()
    {
        return new CustomStreamParser(ResponseStream, null);
    }

    /// <summary>
    /// Maps 0.25 to -2, 0.5 to -1 and 4 to 2; 1 and any other rate give 0.
    /// </summary>
    static int RateToSpeedConverter(Double rate)
    {
        if (DoubleExtensions.IsApproximatelyEqual(rate, 0.25))
            return -2;
        
        if (DoubleExtensions.IsApproximatelyEqual(rate, 0.5))
            return -1;
        
        if (DoubleExtensions.IsApproximatelyEqual(rate, 4))
            return 2;
        
        return 0;
    }

    void HandleMilesightVideoPacket(CustomHeaderBase header, ByteDataChunk data)
    {
        var milesightHeader = (MilesightDataHeader) header;
        VideoCodec2 codec = milesightHeader.Codec;
        // Stored for OnVideoPacketArrived, which reads it when the frame source produces a frame.
        _currentPacketTime = milesightHeader.Timestamp;
        _parser.Submit(data, true, codec);
    }

    int GetPlaybackStateValue(DateTime time)
    {
        String date = time.ToLocalTime().ToString("yyyyMMddHHmmss");
        string path = "/vb.htm?language=ie&PBCurTimePosHttp=" + date;

        string response = HttpRequestExecutor.ExecuteGetRequest(_cgiCommandExecutor, ConParams, path);

        int stateValue = PlaybackPositionParser.ParsePlaybackInt(response);

        return stateValue;
    }

    void SendControlCommand()
    {
        int speed = RateToSpeedConverter(_optStreamPositionMultiplyCoef);
        string path = $"/vb.htm?language=ie&PBSpeed={speed}&PBStateHttp=2:{_stateValueForControl}";

        HttpRequestExecutor.ExecuteGetRequest(_cgiCommandExecutor, conParams, path);
    }

    void StopStream()
    {
        string path = $"/vb.htm?language=ie&PBStateHttp=-1:{_stateValueForControl}";

        HttpRequestExecutor.ExecuteGetRequest(_cgiCommandExecutor, ConParams, path);
    }

    void OnVideoPacketArrived(RawFrame data)
    {
        // Example: previous stamp 1000, current 1040 at rate 4 adds 40 × 4 = 160 ms. A stamp that
        // goes backwards wraps the unsigned subtraction to a huge value, and any gap over 1500
        // becomes 1 before scaling.
        double delta = _currentPacketTime - _prevPacketTime;

        if (delta < 0 || delta > 1500)
            delta = 1;

        delta *= _optStreamPositionMultiplyCoef;

        // The cast drops fractional milliseconds, so a 1 ms step at rate 0.25 adds 0 ms.
        var deltaTimeSpan = new TimeSpan(0, 0, 0, 0, (int)delta);

        _currentFragmentTime = _currentFragmentTime.Add(deltaTimeSpan);
        _prevPacketTime = _currentPacketTime;

        data.TimeStamp = _currentFragmentTime;

        PushFrame(data);

        // Checked after the frame is pushed, so the frame that crosses a fragment end keeps its
        // time; past the last fragment, the exception ends playback.
        if (_currentFragmentTime >= _archiveFragments[_currentFragmentIndex].EndTime)
        {
            if (_currentFragmentIndex == _archiveFragments.Count - 1)
                throw new EndOfArchiveException("End of archive");

            _currentFragmentIndex++;

            ArchiveFragment fragment = _archiveFragments[_currentFragmentIndex];

            // Inside a gap between fragments, the clock jumps to the next start minus the last
            // step, so the next frame's step lands near that start.
            if (_currentFragmentTime < fragment.StartTime)
                _currentFragmentTime = fragment.StartTime - deltaTimeSpan;
        }
    }

    void SendKeepAlivePacket(WorkerContext cancelToken)
    {
        CancellationToken token = cancelToken.Token;
        // The keepalive query carries the state value, not a time.
        string path = $"/vb.htm?language=ie&PBCurTimePosHttp={_stateValueForControl}";

        // Requests are paced by a 3000 ms DelayTimer; failures are logged and the loop continues
        // until cancellation.
        DelayTimer timeInterval = new DelayTimer(3000);

        while (!token.IsCancellationRequested)
        {
            try
            {
                timeInterval.WaitIfNeeded();

                HttpRequestExecutor.ExecuteGetRequest(_cgiCommandExecutor, ConParams, path);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "Error while sending keepalive command.");
            }
        }
    }

    /// <summary>
    /// Returns the first fragment whose inclusive range holds the time, so a time equal to one
    /// fragment's end and the next one's start picks the earlier fragment.
    /// </summary>
    int CalculateFragmentIndex(DateTime time)
    {
        for (int index = 0; index < _archiveFragments.Count; index++)
        {
            if (time >= _archiveFragments[index].StartTime && time <= _archiveFragments[index].EndTime)
                return index;
        }

        throw new ArgumentOutOfRangeException($"Can not calculate fragment index. Desired time is out of all fragments: {time}");
    }
}
