using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;

/// <summary>
/// The Axis cameras' archive (AxisDevicePlugin's archive streams): plays over RTSP, on the camera's RTSP port, the
/// recording on the camera's SD card that holds the asked time. The fragments and the recordings are the ones the
/// camera's list.cgi gives (the request of AxisArchiveProvider, the plug-in's fragment list); a recording is played on
/// the path of the Axis archive player of BriteVioeviceInternal.cs ("/axis-media/media.amp?recordingid=ID&amp;pull=1").
/// </summary>
internal class ArchiveStreamProvider : ArchiveFrameSourceBase
{
    public ArchiveStreamProvider(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
        : base(conParams, archiveSubParams)
    {
    }

    protected override List<ArchiveFragment> GetArchiveFragments(DateTime startTime, DateTime endTime)
    {
        return new AxisArchiveProvider(ConParams).GetArchiveFragments(startTime, endTime);
    }

    protected override int GetTcpPort()
    {
        return new AxisStreamingSource(ConParams).GetRtspPort();
    }

    protected override string GetMediaPath()
    {
        var query = string.Format("/axis-cgi/record/list.cgi?recordingid=all&diskid=SD_DISK&starttime={0:o}&stoptime={1:o}&sortorder=ascending",
            ActualStartTime, ActualEndTime);
        var list = HttpRequestExecutor.ExecuteGetRequest(new CgiWebClient(false), ConParams, query);
        if (string.IsNullOrEmpty(list))
            throw new ConnectionException("Не удалось поулчить список фрагментов");

        // The first recording that has not ended before the asked time (the list is in ascending order).
        var recording = XDocument.Parse(list).Descendants("recording").FirstOrDefault(r =>
            string.IsNullOrEmpty((string)r.Attribute("stoptime"))
            || DateTime.Parse((string)r.Attribute("stoptime"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) > ActualStartTime);
        if (recording == null)
            throw new ConnectionException("The camera has no recording at the asked time");
        return "/axis-media/media.amp?recordingid=" + (string)recording.Attribute("recordingid") + "&pull=1";
    }

    protected override TimeSpan GetFrameDuration()
    {
        return TimeSpan.Zero;
    }

    protected override string GetScale()
    {
        return "1.000";
    }
}
