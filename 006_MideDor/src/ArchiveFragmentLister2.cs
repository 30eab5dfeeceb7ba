/*
 * Asks the camera over HTTP for its SD card recordings within a time window and turns each
 * recording element of the XML reply into an ArchiveFragment. The list is sorted ascending by the
 * camera, published through FragmentListPublisher and then returned.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;

public class ArchiveFragmentLister2 : ArchiveFragmentProvider
{
    public ArchiveFragmentLister2(ConnectionParameters conParams) : base(conParams)
    {
    }

    public override List<ArchiveFragment> GetArchiveFragments(DateTime @from, DateTime to)
    {
        // Both bounds use the round-trip "o" format, so the offset or UTC marker of the DateTime
        // values goes into the query.
        var url = $"/axis-cgi/record/list.cgi?recordingid=all&diskid=SD_DISK&starttime={@from:o}&stoptime={to:o}&sortorder=ascending";
        if (ConParams.IsMultiChannelServer)
        {
            // Only multi-channel servers get a source filter, so a single-channel device lists
            // recordings from every source.
            url += "&source=" + ConParams.ChannelNum;
        }

        var webClient = new CameraWebClient(false);
        var request = new PsiaRequest(ConParams, url);
        var webRequest = WebRequestFactory.Create(request);
        var response = webClient.GetResponseString(webRequest, null, null, null);

        // A null or empty reply throws, and a reply that is not XML makes XDocument.Parse throw,
        // so an empty list means the camera answered with no usable recordings.
        if (string.IsNullOrEmpty(response))
            throw new ConnectionException("Не удалось поулчить список фрагментов");

        var xmlDoc = XDocument.Parse(response);
        var root = xmlDoc.Root;
        var fragmentList = new List<ArchiveFragment>();
        if (root != null)
        {
            var recordings = root.Element("recordings");
            if (recordings != null)
            {
                foreach (var record in recordings.Descendants("recording"))
                {
                    var fromStr = record.Attribute("starttime").Value;
                    var toStr = record.Attribute("stoptime").Value;
                    if (!string.IsNullOrEmpty(fromStr))
                    {
                        var fromDateTime = DateTime.Parse(fromStr, null, System.Globalization.DateTimeStyles.RoundtripKind);
                        // A missing stoptime is treated as a recording still in progress; its end
                        // becomes two minutes before the current UTC time, e.g. at 12:00Z the
                        // fragment ends at 11:58Z.
                        var toDateTime = !string.IsNullOrEmpty(toStr) ? DateTime.Parse(toStr, null, System.Globalization.DateTimeStyles.RoundtripKind) : DateTime.UtcNow.AddMinutes(-2);
                        fragmentList.Add(new ArchiveFragment(fromDateTime, toDateTime));
                    }
                }
            }
        }

        // The list is published even when it is empty.
        FragmentListPublisher.Publish(fragmentList);
        return fragmentList;
    }
}
