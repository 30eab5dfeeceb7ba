/*
 * Lists the archive fragments recorded on the camera for a time range by sending a getSlices CGI
 * request and deserializing the XML reply into ArchiveFragment objects. Failures from the executor
 * propagate to the caller. Any failure while parsing is logged and turned into an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Gardalor.IpDevices.Storage.Archive;
using MideDor.DevCon.Vivotek.Models.VivotekCam.Archive.Model;

public class VivotekArchiveProvider : ArchiveFragmentProvider
{
    private readonly ICgiCommandExecutor _cgiCommandExecutor;

    public VivotekArchiveProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, ICgiCommandExecutor cgiCommandExecutor = null) : base(conParams)
    {
        // A null executor argument falls back to one from CgiCommandExecutorFactory.
        _cgiCommandExecutor = cgiCommandExecutor ?? CgiCommandExecutorFactory.Create();
    }

    public override List<ArchiveFragment> GetArchiveFragments(DateTime archiveBeginTime, DateTime archiveEndTime)
    {
        // The format prints the value as given, with T and Z as literal characters; no time-zone
        // conversion happens here.
        string strBeginTime = archiveBeginTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
        string strEndTime = archiveEndTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
        string request = $"/cgi-bin/admin/lsctrlrec.cgi?cmd=getSlices&recStartTime={strBeginTime}&recEndTime={strEndTime}";
        var response = _cgiCommandExecutor.ExecuteText(WebRequestFactory.CreateGetRequest(new RequestSettings(ConParams, request)));
        var result = ParseFragmentsResponse(response);
        return result;
    }
    private static List<ArchiveFragment> ParseFragmentsResponse(string response)
    {
        try
        {
            using (var reader = new System.IO.StringReader(response))
            {
                var serializer = new XmlSerializer(typeof(VivotekArchiveStorage));
                var data = (VivotekArchiveStorage)serializer.Deserialize(reader);
                var result = data.ArchiveFragments.Select(f => f.ToArchiveFragment()).ToList();
                return result;
            }
        }
        catch (Exception ex)
        {
            // A null reply, malformed XML or a missing root list (ArchiveFragments null, making
            // Select throw) all land here. An empty list can therefore also mean a failed parse.
            Logger.WriteExceptionInfo(ex, $"Failed on parse fragments xml response:\r\n{response}");
            return new List<ArchiveFragment>();
        }
    }
}
