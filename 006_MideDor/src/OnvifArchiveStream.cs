/*
 * Plays back recorded video over RTSP using TCP only, through a replay session bounded by the
 * actual start and end times. Fragment lookup stores the client's fragments, and the current
 * FragmentIndex picks the media path and RTSP port from them, so GetArchiveFragments must run
 * before either is read. The client is initialized again each time the stream opens. Each raw
 * chunk updates a device time, and frame timestamps are built from that time.
 */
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
using OnvifDeviceInfoClient = ArchiveWatcher;

public class OnvifArchiveStream : ArchiveFrameSourceBase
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
        StreamOptions4.ConnectionOrder = RtspProtocolConnectionOrder.OnlyTCP;
        // The recording's format is the channel's main stream's (the base's session needs one; nothing else names it).
        StreamOptions4.VideoFormat = subStreamParameters[0].StreamFormat;
    }

    #endregion Construction

    #region Overrides

    protected override bool OpenStream(CancellationToken cancelToken)
    {
        _deviceInfoClient.InitializeClients();
        return base.OpenStream(cancelToken);
    }

    protected override string GetMediaPath()
    {
        return _fragments[FragmentIndex].MediaPath;
    }

    protected override int GetTcpPort()
    {
        return _fragments[FragmentIndex].RtspPort;
    }

    protected override List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
    {
        _fragments = _deviceInfoClient.GetArchiveFragments(from, to);
        return new List<ArchiveFragment>(_fragments);
    }

    protected override TimeSpan GetFrameDuration()
    {
        // Every frame is taken as one second long, and the end check in OnFrameReceived adds this
        // duration to the frame time.
        return TimeSpan.FromSeconds(1.0);
    }

    protected override RtspConnectionBase CreateTcpTransport(RtspStreamSettings settings)
    {
        OnvifReplaySession remote = new OnvifReplaySession(settings, tcpClientFactory, ActualStartTime, ActualEndTime);
        return remote;
    }

    protected override string GetScale()
    {
        return "1";
    }

    protected override void OnFrameReceived(Gardalor.Frames.Video.RawVideoFrame frame)
    {
        DateTime currentOnvifDeviceUtcTime = ActualStartTime.AddMilliseconds(CurrentOffsetMs);
        // Adds only the millisecond part of start plus offset to the last device time; for
        // example, start 10:00:00.000 and offset 1250 ms give 10:00:01.250, so 250 ms is added.
        CurrentFrameTime = _onvifDeviceUtcTime.AddMilliseconds(currentOnvifDeviceUtcTime.Millisecond);
        // Once a frame's end reaches the range end, the event source is marked active.
        if ((CurrentFrameTime + FrameDuration) >= ActualEndTime)
        {
            eventSource.IsActive = true;
        }
        frame.TimeStamp = CurrentFrameTime;
        PushFrame(frame);
    }

    protected override void OnRawChunkReceived(ByteDataChunk data)
    {
        const int headerLength = 4;
        int offset = data.BeginOffset + headerLength;
        // Reads the big-endian 32-bit value four bytes past the chunk start and treats it as NTP
        // seconds in UTC.
        uint milliseconds = BigEndianReader.Instance().ReadUInt32(data.Buffer, offset);
        _onvifDeviceUtcTime = NtpTime.FromNtpSeconds(milliseconds, DateTimeKind.Utc);
    }

    #endregion
}
