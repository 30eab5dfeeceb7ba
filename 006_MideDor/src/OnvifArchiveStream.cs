using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Storage.Archive;
using Basic.Protocols.RtspRtp.Rtsp;

public class OnvifArchiveStream : ArchiveStreamBase2
{
    #region Member Variables

    private readonly OnvifDeviceInfoClient _deviceInfoClient;
    private List<ArchiveFragmentWithMediaPathAndPort> _fragments;
    private DateTime _onvifDeviceUtcTime;

    #endregion

    #region Construction

    public OnvifArchiveStream(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams, SubStreamParameters[] subStreamParameters)
        : base(conParams, archiveSubParams)
    {
        _deviceInfoClient = new OnvifDeviceInfoClient(conParams, subStreamParameters);
        // Archive replay is received over RTSP interleaved on TCP.
        StreamOptions4.SetInterleavedMode(RtspProtocolConnectionOrder.TcpInterleaved);
    }

    #endregion Construction

    #region Overrides

    protected override bool Start(CancellationToken cancelToken)
    {
        // Clients must be initialized before base.Start asks for fragments.
        _deviceInfoClient.InitializeClients();
        return base.Start(cancelToken);
    }

    protected override string GetMediaPath()
    {
        // Uses the fragment list filled by GetArchiveFragments; CurrentFragmentIndex must fall
        // within it.
        return _fragments[CurrentFragmentIndex].MediaPath;
    }

    protected override int GetRtspPort()
    {
        return _fragments[CurrentFragmentIndex].RtspPort;
    }

    protected override List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
    {
        // Kept so media path and RTSP port can be looked up per fragment later.
        _fragments = _deviceInfoClient.GetArchiveFragments(from, to);
        return new List<ArchiveFragment>(_fragments);
    }

    protected override TimeSpan GetPollInterval()
    {
        return TimeSpan.FromSeconds(1.0);
    }

    protected override RtspRequest CreateReplaySession(ArchiveStreamSettings settings)
    {
        OnvifReplaySession remote = new OnvifReplaySession(settings, DeviceConnector, NextModeStart, To);
        return remote;
    }

    protected override string GetSessionVersion()
    {
        return "1";
    }

    protected override void ProcessVideoFrame(RawVideoFrame frame)
    {
        DateTime currentOnvifDeviceUtcTime = GetCurrentUtcTime();
        // The timestamp is the base time from ParseBaseTime plus only the millisecond component
        // (0..999) of the current UTC time.
        CurrentTimeStamp = _onvifDeviceUtcTime.AddMilliseconds(currentOnvifDeviceUtcTime.Millisecond);
        // Stops the receiver once the frame time plus _addTimeSpan reaches the requested end.
        if ((CurrentTimeStamp + _addTimeSpan) >= To)
        {
            Receiver.StopRequest = true;
        }
        frame.TimeStamp = CurrentTimeStamp;
        UpdateAvailableSubType(frame);
    }

    protected override void ParseBaseTime(ByteDataChunk data)
    {
        // The value is read after a 4-byte header as a big-endian unsigned 32-bit number.
        const int headerLength = 4;
        int offset = data.BeginOffset + headerLength;
        uint milliseconds = BigEndianReader.GetInstance().ReadUInt32(data.Buffer, offset);
        _onvifDeviceUtcTime = BasicDate.FromTicksAndDateTimeKind(milliseconds, DateTimeKind.Utc);
    }

    #endregion
}
