/*
 * Plays recorded video from a device over RTSP on TCP port 554 by filling in the hooks of an
 * archive frame source base: media path, port, play request, fragment list, fragment-end tolerance
 * and scale. The base decides when each hook runs. Fragment lists come from a provider built once
 * in the constructor, and the stream format is fixed to H.264.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

class KedacomArchiveStream : ArchiveFrameSourceBase
{
    private readonly ArchiveFragmentsProvider2 _fragmentsProvider;
    
    public KedacomArchiveStream(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) 
        : base(conParams, archiveSubParams)
    {
        // Created once per stream and reused by every GetArchiveFragments call, so fragment
        // queries share its connection parameters.
        _fragmentsProvider = new ArchiveFragmentsProvider2(conParams, null);
        StreamOptions4.VideoFormat = Gardalor.Config.VideoStreamFormats.H264;
    }
    
    protected override string GetMediaPath()
    {
        return "/realtime?id=0;mode=videoonly;rid=Recording_0;agent=onvif";
    }

    protected override int GetTcpPort()
    {
        return 554;
    }

    protected override RtspConnectionBase CreateTcpTransport(ArchiveStreamSettings currentSurceType)
    {
        // The request spans ActualStartTime to ActualEndTime at speed "1.000", which agrees with
        // the scale "1" returned by GetScale.
        RtspPlayRequest descriptor = new RtspPlayRequest(
            currentSurceType, tcpClientFactory,
            ActualStartTime, ActualEndTime, "1.000", null, null);

        return descriptor;
    }

    protected override List<ArchiveFragment> GetArchiveFragments(DateTime start, DateTime end)
    {
        return _fragmentsProvider.GetArchiveFragments(start, end);
    }

    protected override TimeSpan GetFrameDuration()
    {
        // Two seconds: the frame-time tolerance at a fragment's end before playback moves to the next.
        return TimeSpan.FromSeconds(2);
    }

    protected override string GetScale()
    {
        return "1";
    }
}
