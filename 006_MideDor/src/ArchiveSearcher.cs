/*
 * Searches a camera's recording index through the PSIA content search endpoint and returns the
 * recorded time spans of one track. GetArchiveFragments posts a CMSearchDescription document page
 * by page under one search id and advances the result position by the number of items each page
 * holds. It stops when the status is anything but MORE, when a page is empty or when the response
 * is empty. The time format in both directions depends on the firmware version, which is looked up
 * lazily once per searcher: older firmware uses local time and newer firmware uses UTC. Parsed
 * fragment times are always returned in UTC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

public class ArchiveSearcher
{
    protected virtual string SearchResultPosition
    {
        get { return "searchResultPosition"; }
    }

    protected virtual string MaxSearchMatchResults
    {
        get { return "maxSearchMatchResults"; }
    }

    /// <summary>
    /// Firmware older than this version has its request and response times handled as local time,
    /// while this version and newer are handled as UTC.
    /// </summary>
    private static readonly System.Version LocalTimeVersionLimit = new System.Version("5.4");

    /// <summary>
    /// This one static client is shared by every searcher for the device-info request.
    /// </summary>
    private static readonly CgiWebClient VersionHttpClient = new CgiWebClient(false);
    private static readonly string DeviceInfoPath = "/PSIA/System/deviceInfo";
    /// <summary>
    /// The lookarounds leave only the text between the optional space plus V and the closing tag,
    /// so &lt;firmwareVersion&gt;V5.3.1&lt;/firmwareVersion&gt; yields 5.3.1, which is below 5.4.
    /// </summary>
    private static readonly Regex FirmwareVersionRegex = new Regex("(?<=(<firmwareVersion>\\s?V)).+(?=(</firmwareVersion>))");

    private readonly string _trackId;
    private readonly CgiWebClient _httpClient;
    private readonly ConnectionParameters _conParams;

    private readonly Lazy<bool> _isLocalTime;

    public ArchiveSearcher(ConnectionParameters conParams, string trackId)
    {
        _httpClient = new CgiWebClient(false);

        _conParams = conParams;
        _trackId = trackId;
        // The firmware is queried at most once per searcher, when the first search request is built,
        // and the result is shared across threads.
        _isLocalTime = new Lazy<bool>(() => IsVersionWithLocalTime(conParams), LazyThreadSafetyMode.ExecutionAndPublication);
    }

    private static System.Version GetVersion(ConnectionParameters conParams)
    {
        var resp = HttpRequestExecutor.ExecuteGetRequest(VersionHttpClient, conParams, DeviceInfoPath);
        // A response without a matching tag leaves Value empty, and the Version constructor then
        // throws, which IsVersionWithLocalTime catches.
        var version = FirmwareVersionRegex.Match(resp).Value;
        var parse = new System.Version(version);
        return parse;
    }

    public static bool IsVersionWithLocalTime(ConnectionParameters conParams)
    {
        try
        {
            // Any failure, whether network or parse, is logged and treated like version 5.4 or
            // later, so times go out as UTC.
            var parse = GetVersion(conParams);
            if (parse < LocalTimeVersionLimit)
                return true;
        }
        catch (Exception e)
        {
            ErrorLogger.Write(e, "Cannot get firmware version of camera");
        }
        return false;
    }

    public virtual List<ArchiveFragment> GetArchiveFragments(DateTime startTime, DateTime endTime, XElement extraParameters = null)
    {
        var archiveFragments = new List<ArchiveFragment>();
        // The same searchID is reused for every page so the requests form one search, while
        // position moves through its results.
        int position = 0;
        var guid = Guid.NewGuid();
        while (true)
        {

            var searchId = guid;
            var xml = BuildSearchRequest(_trackId, position, startTime, endTime, searchId, extraParameters);
            var sUri = new RequestSettings(_conParams, "/PSIA/ContentMgmt/search");
            var content = new WebRequestData(xml, Encoding.UTF8);

            WebRequest request = WebRequestFactory.CreatePostRequest(sUri);
            // Errors from the request or from XDocument.Parse are not caught here, so they reach
            // the caller and the fragments gathered so far are not returned.
            string resp = _httpClient.DownloadString(request, content);
            // An empty response ends the search.
            if (!string.IsNullOrEmpty(resp))
            {
                XDocument doc = XDocument.Parse(resp);
                List<ArchiveFragment> list;
                bool finished = ParseSearchResponse(doc, out list);
                archiveFragments = archiveFragments.Concat(list).ToList();
                if (finished)
                {
                    break;
                }
                // This counts every searchMatchItem, including any that ParseSearchResponse
                // skipped for lacking a time, so the next page starts after everything the device
                // sent. For example, 40 items on a MORE page move position from 0 to 40. A page
                // with no items ends the loop even when the status is MORE.
                int received = doc.Descendants(doc.Root.GetDefaultNamespace() + "searchMatchItem").Count();
                if (received == 0)
                {
                    break;
                }
                position += received;
            }
            else
            {
                break;
            }
        }

        return archiveFragments;
    }

    private bool ParseSearchResponse(XDocument document, out List<ArchiveFragment> fragments)
    {
        fragments = new List<ArchiveFragment>();
        if (document.Root == null)
            throw new Basic.Exceptions.ParsingException("Ошибка при чтении xml");

        var ns = document.Root.GetDefaultNamespace();
        var searchMatchItems = document.Descendants(ns + "searchMatchItem");
        foreach (var searchMatchItem in searchMatchItems)
        {
            var startTime = searchMatchItem.Descendants(ns + "startTime").FirstOrDefault();
            var endTime = searchMatchItem.Descendants(ns + "endTime").FirstOrDefault();
            // Items lacking either a start or an end time are skipped.
            if (startTime != null && endTime != null)
            {
                fragments.Add(new ArchiveFragment(ParseTime(startTime.Value), ParseTime(endTime.Value)));
            }
        }

        var responseStatus = document.Descendants(ns + "responseStatusStrg").FirstOrDefault();
        if (responseStatus != null)
        {
            // Only MORE asks for another page; every other status, and a missing status element,
            // ends the search.
            switch (responseStatus.Value)
            {
                case "MORE":
                    //Continue processing results
                    return false;
                case "OK":
                case "FAILED":
                case "NO MATCHES":
                case "PARAM ERROR":
                case "INVALID TIME":
                case "INVALID SRC ID":
                case "INVALID TRACK ID":
                case "TIMEOUT":
                    /* Stop processing results */
                    return true;
                default:
                    /* Stop processing results */
                    return true;
            }
        }

        /* Stop processing results */
        return true;
    }

    private string BuildSearchRequest(string trackId, int position, DateTime startTime, DateTime endTime, Guid searchId, XElement extraParameters = null)
    {
        // The elements carry no namespace, and the name of the position element comes from the
        // overridable SearchResultPosition property.
        var requestXml = new XDocument(
                            new XElement("CMSearchDescription",
                                new XElement("searchID", searchId),
                                new XElement("trackList", new XElement("trackID", trackId)),
                                new XElement("timeSpanList", new XElement("timeSpan",
                                    new XElement("startTime", FormatTime(startTime)),
                                    new XElement("endTime", FormatTime(endTime)))),
                                new XElement(SearchResultPosition, position)
                            ));

        if (extraParameters != null)
        {
            // The child elements of extraParameters are appended after the position element, while
            // the wrapper element itself is not added.
            requestXml.Element("CMSearchDescription").Add(
                extraParameters.Elements().Select(param => param));
        }
        return XmlExtensions.ToXmlString(requestXml);
    }

    private string FormatTime(DateTime time)
    {
        DateTime localTime = _isLocalTime.Value ? time.ToLocalTime() : time.ToUniversalTime();
        // The time, local on older firmware and UTC otherwise, is written with a literal Z, for
        // example 2024-01-02T03:04:05Z, matching what ParseTime strips.
        string sDateTime = String.Format("{0:yyyy-MM-ddTHH:mm:ssZ}", localTime);

        return sDateTime;
    }

    private DateTime ParseTime(string text)
    {
        // Every Z is removed first, then the text is read as local time or UTC according to the
        // firmware and always returned in UTC. On UTC firmware, T03:04:05Z stays 03:04:05 UTC.
        var str = text.Replace("Z", string.Empty);
        System.Globalization.DateTimeStyles style = _isLocalTime.Value ? System.Globalization.DateTimeStyles.AssumeLocal : System.Globalization.DateTimeStyles.AssumeUniversal;
        return DateTime.Parse(str, System.Globalization.DateTimeFormatInfo.InvariantInfo, style).ToUniversalTime();
    }
}
