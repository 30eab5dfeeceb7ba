using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Plays recorded video over RTSP from a fixed recording path and port, with fragment lookup
/// delegated to the shared provider.
/// </summary>
class KedacomArchiveStream : ArchiveStreamBase2
{
    private readonly ArchiveFragmentsProvider2 _fragmentsProvider;
    
    public KedacomArchiveStream(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) 
        : base(conParams, archiveSubParams)
    {
        _fragmentsProvider = new ArchiveFragmentsProvider2(conParams, null);
    }
    
    protected override string GetRtspPath()
    {
        // The path is fixed: recording Recording_0, video only, regardless of sub-stream
        // parameters.
        return "/realtime?id=0;mode=videoonly;rid=Recording_0;agent=onvif";
    }

    protected override int GetRtspPort()
    {
        return 554;
    }

    protected override RtspRequest CreateStream(ArchiveStreamSettings currentSurceType)
    {
        // The "1.000" argument is passed as a fixed value with no per-request override.
        RtspRequestBase descriptor = new RtspRequestBase(
            currentSurceType, DeviceConnector,
            StreamUrl, StreamPort, "1.000", null, null);

        return descriptor;
    }

    protected override List<ArchiveFragment> GetArchiveFragments(DateTime start, DateTime end)
    {
        return _fragmentsProvider.GetArchiveFragments(start, end);
    }

    protected override TimeSpan GetFragmentLength()
    {
        // Fragments are treated as two seconds long.
        return TimeSpan.FromSeconds(2);
    }

    protected override string GetProtocolVersion()
    {
        return "1";
    }
}
