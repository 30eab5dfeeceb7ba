/*
 * Lists the recordings stored on the device's SD card between two dates by calling its
 * recording-list CGI and turning the XML reply into archive fragments. The query string is built
 * first, narrowed to one source only on multi-channel servers, and then sent through the CGI web
 * client. An empty reply is treated as a connection failure. The parsed fragments are then passed
 * to the overlap merger, and the same list is returned.
 */
using System;
using System.Xml.Linq;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;

public class ArchiveFragmentLister : ArchiveFragmentProvider
{
    public ArchiveFragmentLister(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    /// <summary>
    /// Each recording element becomes one fragment from its starttime to its stoptime, in the order
    /// the reply lists them. A recording with an empty starttime is skipped. An empty stoptime
    /// gives an end two minutes before the current UTC time.
    /// </summary>
    public override System.Collections.Generic.List<ArchiveFragment> GetArchiveFragments(DateTime afterDate, DateTime beforeDate)
    {
        // The "o" specifier writes both dates in round-trip ISO 8601 form, so each argument's
        // DateTimeKind decides whether a zone suffix such as Z is sent.
        var queryString = string.Format(
            "/axis-cgi/record/list.cgi?recordingid=all&diskid=SD_DISK&starttime={0:o}&stoptime={1:o}&sortorder=ascending",
            afterDate,
            beforeDate);

        // Only multi-channel servers get the source filter, and it carries the configured channel
        // number.
        if (ConParams.IsMultiChannelServer)
            queryString += $"&source={ConParams.ChannelNum}";

        var httpRequest = new CgiWebClient(false);
        var cmd = new CgiRequest2(ConParams, queryString);
        var webRequest = WebRequestFactory.CreateWebRequest(cmd);
        var requestResult = httpRequest.Execute(webRequest, null, null, null);

        // A null or empty reply throws instead of returning an empty list, so callers can tell a
        // failed request from a period with no recordings.
        if (string.IsNullOrEmpty(requestResult))
            throw new ConnectionException("Не удалось поулчить список фрагментов");

        var xDocument = XDocument.Parse(requestResult);
        var root = xDocument.Root;
        var archives = new System.Collections.Generic.List<ArchiveFragment>();
        // A reply with no root or no recordings element gives an empty list, which still goes
        // through the merge call.
        if (root != null)
        {
            var recordings = root.Element("recordings");
            if (recordings != null)
            {
                foreach (var recording in recordings.Descendants("recording"))
                {
                    var start = recording.Attribute("starttime").Value;
                    var stop = recording.Attribute("stoptime").Value;

                    if (string.IsNullOrEmpty(start))
                        continue;

                    // RoundtripKind keeps the kind the text implies; for example, a trailing Z
                    // yields a Utc value.
                    var archFragmentStart = DateTime.Parse(start, null, System.Globalization.DateTimeStyles.RoundtripKind);
                    var archFragmentEnd = !string.IsNullOrEmpty(stop) ? DateTime.Parse(stop, null, System.Globalization.DateTimeStyles.RoundtripKind) : DateTime.UtcNow.AddMinutes(-2);

                    var archiveFragment = new ArchiveFragment(archFragmentStart, archFragmentEnd);

                    archives.Add(archiveFragment);
                }
            }
        }

        // Any return value of MergeOverlapping is ignored, and the caller gets archives as it
        // stands after this call.
        ArchiveFragmentMerger.MergeOverlapping(archives);
        return archives;
    }
}
