using IPsiaCgiCommandExecutor = CgiWebClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

using MideDor.DevCon.PSIA.Archive;

/// <summary>
/// Talks to a PSIA device over HTTP. It searches recorded fragments page by page and converts times
/// between universal time and the device clock.
/// </summary>
public class PsiaDeviceClient
{
    /// <summary>
    /// The logger is shared by all instances of this class.
    /// </summary>
    private static readonly RateLimitedLogger Logger = new RateLimitedLogger(60000, false);

    /// <summary>
    /// Takes the firmware version text that follows a leading "V" inside the firmwareVersion
    /// element.
    /// </summary>
    private static readonly Regex VersionRegex = new Regex(@"(?<=(<firmwareVersion>\s?V)).+(?=(</firmwareVersion>))");

    /// <summary>
    /// Matches "CST" followed by a signed hour count and two minute digits, for example "CST-8:00".
    /// </summary>
    private static readonly Regex TimeZoneRegex = new Regex(
        @"CST(?<timeZoneHoursOffset>\-?\+?\d+):(?<timeZoneMinutesOffset>\d{2})",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    ///     A portion of archive fragments returned by a device.
    /// </summary>
    private class ArchiveFragmentsPortion
    {
        /// <summary>
        ///     The archive fragments.
        /// </summary>
        public readonly List<PsiaArchiveFragment> Fragments;

        /// <summary>
        ///     The response status string.
        /// </summary>
        public readonly string ResponseStatusString;

        /// <summary>
        ///     The number of items on the page, kept as fragments or not.
        /// </summary>
        public int ItemCount;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ArchiveFragmentsPortion" /> class.
        /// </summary>
        /// <param name="archiveFragments">
        ///     The archive fragments.
        /// </param>
        /// <param name="responseStatusString">
        ///     The response status string of a device.
        /// </param>
        public ArchiveFragmentsPortion(List<PsiaArchiveFragment> archiveFragments, string responseStatusString)
        {
            this.Fragments = archiveFragments;
            this.ResponseStatusString = responseStatusString;
        }
    }

    private readonly IPsiaCgiCommandExecutor cgiCommandExecutor;

    private readonly Gardalor.RealTimeFrameProviding.ConnectionParameters conParams;

    /// <summary>
    /// Both values are fetched from the device at most once, on first use. The version check is
    /// locked so that concurrent first calls do not query the device twice.
    /// </summary>
    private readonly Lazy<bool> isVersionWithLocalTime;

    private readonly Lazy<TimeZoneInfo> timeZone;

    /// <summary>
    /// By default the device's playback URIs are used.
    /// </summary>
    private bool useMediaPath = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="PsiaDeviceClient"/> class.
    /// </summary>
    /// <param name="conParams">
    /// The connection parameters.
    /// </param>
    /// <param name="cgiCommandExecutor">
    /// An instance of <see cref="IPsiaCgiCommandExecutor"/>,
    /// if <c>null</c> the default
    ///     implementation is used.
    /// </param>
    public PsiaDeviceClient(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, IPsiaCgiCommandExecutor cgiCommandExecutor = null)
    {
        this.conParams = conParams;
        this.cgiCommandExecutor = cgiCommandExecutor ?? CgiCommandExecutorFactory.Create();
        this.isVersionWithLocalTime = new Lazy<bool>(this.IsVersionWithLocalTimeInternal, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
        this.timeZone = new Lazy<TimeZoneInfo>(this.GetTimeZoneInfo);
    }

    /// <summary>
    ///     Gets or sets a value indicating whether the archive fragment media paths returned
    ///     by the device are used instead of paths computed based on time values.
    /// </summary>
    public bool DecodePlaybackUri
    {
        get
        {
            return this.useMediaPath;
        }

        set
        {
            this.useMediaPath = value;
        }
    }

    /// <summary>
    ///     Gets the path prefix.
    /// </summary>
    protected virtual string PathPrefix => "/PSIA";

    /// <summary>
    ///     Gets the name of the search result position element.
    /// </summary>
    protected virtual string SearchResultPositionElement => "searchResultPosition";

    /// <summary>
    ///     Gets the first version where a time zone is not a local time value.
    /// </summary>
    protected virtual System.Version MinimumFirmwareVersion => new System.Version("5.4");

    /// <summary>
    ///     Gets the device information resource/element path.
    /// </summary>
    private string DeviceInfoPath => this.PathPrefix + "/System/deviceInfo";

    /// <summary>
    ///     Gets the time zone resource/element path.
    /// </summary>
    private string TimeZonePath => this.PathPrefix + "/System/time/timeZone";

    private System.Version GetVersion(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
    {
        string devInfo = HttpRequestExecutor.ExecuteGetRequest(this.cgiCommandExecutor, conParams, this.DeviceInfoPath);
        string versionValue = VersionRegex.Match(devInfo).Value;
        var version = new System.Version(versionValue);
        return version;
    }

    /// <summary>
    /// Returns true only when the version was read and is below MinimumFirmwareVersion. A failed
    /// request or a version that cannot be parsed gives false, so times are then left unconverted.
    /// </summary>
    public bool IsVersionWithLocalTime(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
    {
        try
        {
            System.Version version = this.GetVersion(conParams);

            if (version < this.MinimumFirmwareVersion)
            {
                return true;
            }

        }
        catch (Exception ex)
        {
            Logger.ThrottledDebugException("Cannot get firmware version of camera", ex, string.Empty, false);
        }

        return false;
    }

    /// <summary>
    /// Gets the archive fragments.
    /// </summary>
    /// <param name="trackInfo">
    /// The track info.
    /// </param>
    /// <param name="startDateTime">
    /// The start date time.
    /// </param>
    /// <param name="endDateTime">
    /// The end date time.
    /// </param>
    /// <param name="additionalChildElement">
    /// An additional child element to add.
    /// </param>
    /// <returns>
    /// A list of archive fragments.
    /// </returns>
    public virtual List<PsiaArchiveFragment> SearchArchiveFragments(
        ServiceEndpoint2 trackInfo,
        DateTime startDateTime,
        DateTime endDateTime,
        XElement additionalChildElement = null)
    {
        var archiveFragments = new List<PsiaArchiveFragment>();

        int startPos = 0;
        // A single search ID is used for every page of one search.
        Guid searchId = Guid.NewGuid();
        bool exit = false;
        // The loop keeps requesting pages while the device answers "MORE". Any other status,
        // including an empty or unparsable response, ends the loop.
        while (exit == false)
        {
            ArchiveFragmentsPortion archiveFragmentsPortion = this.GetArchiveFragmentsPortion(
                trackInfo,
                startDateTime,
                endDateTime,
                additionalChildElement,
                searchId,
                startPos);

            // The position advances by the number of items on the page, including items dropped
            // while parsing, and a "MORE" page with no items ends the search.
            if (archiveFragmentsPortion.ResponseStatusString == "MORE")
            {
                exit = archiveFragmentsPortion.ItemCount == 0;
            }
            else if (archiveFragmentsPortion.ResponseStatusString == "OK")
            {
                exit = true;
            }
            else
            {
                exit = true;
                Logger.ThrottledInfo(
                    "Error occurred while requesting archive fragments. {390695C7-E964-409C-B818-8D3A059393BF}",
                    string.Format(
                        "A Device returned status code \"{0}\"",
                        archiveFragmentsPortion.ResponseStatusString),
                    false);
            }

            // Fragments from a final OK page, or from a page with an unknown status, are still
            // added.
            archiveFragments.AddRange(archiveFragmentsPortion.Fragments);
            startPos += archiveFragmentsPortion.ItemCount;
        }

        return archiveFragments;
    }

    /// <summary>
    /// Converts a specified <paramref name="value"/> to the equivalent device time value.
    /// </summary>
    /// <param name="value">
    /// The universal time value to convert.
    /// </param>
    /// <returns>
    /// The equivalent device time value.
    /// </returns>
    public DateTime ToDeviceTime(DateTime value)
    {
        // Devices with newer firmware already use universal time, so the value is returned
        // unchanged.
        if (this.isVersionWithLocalTime.Value == false)
        {
            return value;
        }

        // On older firmware the device clock is taken to be its time zone's local time.
        return TimeZoneInfo.ConvertTimeFromUtc(value, this.timeZone.Value);
    }
    /// <summary>
    ///     Gets device version and make a decision wheither it is necessary
    ///     to convert time to local time or it must be left as it is.
    /// </summary>
    /// <returns>
    /// <c>true</c> if the device uses local time; <c>false</c> otherwise.
    /// </returns>
    private bool IsVersionWithLocalTimeInternal()
    {
        try
        {
            System.Version version = this.GetVersionInternal();

            // When the version cannot be read, the result is false and times are treated as
            // universal time.
            if (version < this.MinimumFirmwareVersion)
            {
                return true;
            }
        }
        catch (Exception ex)
        {
            Logger.ThrottledDebugException(
                "Cannot get firmware version of camera. {43AEC483-ED0F-460A-BD0C-845BF9AEE899}",
                ex,
                string.Empty,
                false);
        }

        return false;
    }

    private System.Version GetVersionInternal()
    {
        string devInfo = HttpRequestExecutor.ExecuteGetRequest(this.cgiCommandExecutor, this.conParams, this.DeviceInfoPath);
        // If the regex does not match, Version receives an empty string and throws. The catch in
        // the caller handles this.
        string versionValue = VersionRegex.Match(devInfo).Value;
        var version = new System.Version(versionValue);
        return version;
    }

    /// <summary>
    /// Gets the archive fragments portion.
    /// </summary>
    /// <param name="trackInfo">
    /// The track info.
    /// </param>
    /// <param name="startDateTime">
    /// The start date time.
    /// </param>
    /// <param name="endDateTime">
    /// The end date time.
    /// </param>
    /// <param name="additionalChildElement">
    /// The additional child element.
    /// </param>
    /// <param name="searchId">
    /// The search id.
    /// </param>
    /// <param name="startAt">
    /// The start at.
    /// </param>
    /// <returns>
    /// The <see cref="ArchiveFragmentsPortion"/>.
    /// </returns>
    private ArchiveFragmentsPortion GetArchiveFragmentsPortion(
        ServiceEndpoint2 trackInfo,
        DateTime startDateTime,
        DateTime endDateTime,
        XElement additionalChildElement,
        Guid searchId,
        int startAt)
    {
        string searchDescriptionDocument = this.GetSearchDescriptionDocument(
            trackInfo.Id,
            startAt,
            startDateTime,
            endDateTime,
            searchId,
            additionalChildElement);

        string responseString = HttpRequestExecutor.ExecutePostRequest(
            this.cgiCommandExecutor,
            this.conParams,
            this.PathPrefix + "/ContentMgmt/search",
            searchDescriptionDocument);

        ArchiveFragmentsPortion archiveFragmentsPortion;
        // A response that is empty or not valid XML becomes an empty portion with an empty status,
        // and the search loop then stops.
        if (this.TryParse(trackInfo.Path, responseString, out archiveFragmentsPortion))
        {
            return archiveFragmentsPortion;
        }

        var tmpArchiveFragments = new List<PsiaArchiveFragment>();
        archiveFragmentsPortion = new ArchiveFragmentsPortion(tmpArchiveFragments, string.Empty);
        return archiveFragmentsPortion;
    }

    /// <summary>
    /// Gets the search description document.
    /// </summary>
    /// <param name="trackId">
    /// The track id.
    /// </param>
    /// <param name="searchResultPosition">
    /// The search position.
    /// </param>
    /// <param name="startTime">
    /// The start time.
    /// </param>
    /// <param name="endTime">
    /// The end time.
    /// </param>
    /// <param name="searchId">
    /// The search id.
    /// </param>
    /// <param name="additionalChildElement">
    /// The element whose children are added to the search description.
    /// </param>
    /// <returns>
    /// The search description document.
    /// </returns>
    private string GetSearchDescriptionDocument(
        string trackId,
        int searchResultPosition,
        DateTime startTime,
        DateTime endTime,
        Guid searchId,
        XElement additionalChildElement)
    {
        // The bounds are sent in device time, formatted as yyyy-MM-ddTHH:mm:ssZ.
        string startTimeString = this.TimeToTimeString(startTime);
        string endTimeString = this.TimeToTimeString(endTime);
        var searchDescriptionElement = new XElement(
            "CMSearchDescription",
            new XElement("searchID", searchId),
            new XElement(
                "trackList",
                new XElement("trackID", trackId)),
            new XElement("timeSpanList", new XElement("timeSpan",
                    new XElement("startTime", startTimeString),
                    new XElement("endTime", endTimeString))),
            new XElement(this.SearchResultPositionElement, searchResultPosition));

        var searchDescriptionDocument = new XDocument(searchDescriptionElement);

        // Only the children of the additional element are appended, not the element itself.
        if (additionalChildElement != null)
        {
            searchDescriptionDocument.Element("CMSearchDescription")
                .Add(additionalChildElement.Elements().Select(param => param));
        }

        return XmlExtensions.ToXmlString(searchDescriptionDocument);
    }

    /// <summary>
    /// Tries to parse the response and creates the archive fragments portion.
    /// </summary>
    /// <param name="trackInfoFormat">
    /// The track info format.
    /// </param>
    /// <param name="responseString">
    /// The response string.
    /// </param>
    /// <param name="archiveFragmentsPortion">
    /// The archive fragments portion.
    /// </param>
    /// <returns>
    /// <c>True</c> if the parsing is successful; <c>false</c> otherwise.
    /// </returns>
    private bool TryParse(string trackInfoFormat, string responseString, out ArchiveFragmentsPortion archiveFragmentsPortion)
    {
        archiveFragmentsPortion = null;

        XDocument responseDocument;
        if (TryParseResponseDocument(responseString, out responseDocument) == false)
        {
            return false;
        }

        // Element names are looked up in the root's default namespace, so responses with or
        // without a namespace both parse.
        XNamespace responseNamespace = responseDocument.Root.GetDefaultNamespace();
        IEnumerable<XElement> searchMatchItemElements = responseDocument.Descendants(responseNamespace + "searchMatchItem");
        var archiveFragments = new List<PsiaArchiveFragment>();
        foreach (XElement searchMatchItemElement in searchMatchItemElements)
        {
            PsiaArchiveFragment archiveFragment;
            if (this.TryGetArchiveFragment(trackInfoFormat, responseNamespace, searchMatchItemElement, out archiveFragment))
            {
                archiveFragments.Add(archiveFragment);
            }
        }

        // The status is null when the response has no responseStatusStrg element, and the search
        // loop treats that as a stop.
        string statusString = GetResponseStatusString(responseDocument, responseNamespace);

        archiveFragmentsPortion = new ArchiveFragmentsPortion(archiveFragments, statusString) { ItemCount = searchMatchItemElements.Count() };
        return true;
    }

    /// <summary>
    /// Tries to the get an archive fragments from the specified parameters.
    /// </summary>
    /// <param name="trackInfoFormat">
    /// The track info format.
    /// </param>
    /// <param name="responseNamespace">
    /// The namespace.
    /// </param>
    /// <param name="searchMatchItemElement">
    /// The search match item element.
    /// </param>
    /// <param name="archiveFragment">
    /// The archive fragment.
    /// </param>
    /// <returns>
    /// <c>True</c> if an archive fragment is successfully fetched;
    ///     <c>false</c>
    ///     otherwise.
    /// </returns>
    private bool TryGetArchiveFragment(
        string trackInfoFormat,
        XNamespace responseNamespace,
        XElement searchMatchItemElement,
        out PsiaArchiveFragment archiveFragment)
    {
        archiveFragment = null;

        XElement startTimeElement = searchMatchItemElement.Descendants(responseNamespace + "startTime").FirstOrDefault();
        XElement endTimeElement = searchMatchItemElement.Descendants(responseNamespace + "endTime").FirstOrDefault();
        XElement playbackUriElement = searchMatchItemElement.Descendants(responseNamespace + "playbackURI").FirstOrDefault();

        // Items without both a start time and an end time are skipped. A missing playbackURI is
        // allowed.
        if (startTimeElement == null || endTimeElement == null)
        {
            return false;
        }

        DateTime startTime = ParseTimeString(startTimeElement.Value);
        DateTime endTime = ParseTimeString(endTimeElement.Value);

        DateTime correctedStartTime = this.ConvertTimeToUtc(startTime);
        DateTime correcteEndTime = this.ConvertTimeToUtc(endTime);
        bool playbackUriExists = playbackUriElement != null;
        // The streaming URI is null when the device gives none or when DecodePlaybackUri is off,
        // so the fragment falls back to a time-based path.
        string curStreamingUri = playbackUriExists && this.DecodePlaybackUri
                                     ? NetworkAddressHelper.GetAddressPart(NetworkAddressHelper.StripScheme(playbackUriElement.Value), Basic.Utils.Network.AddressPart.MediaPath, string.Empty)
                                     : null;

        archiveFragment = new PsiaArchiveFragment(
            correctedStartTime,
            correcteEndTime,
            curStreamingUri,
            trackInfoFormat);
        return true;
    }

    /// <summary>
    /// Converts a specified <paramref name="dateTime"/> to a universal time.
    /// </summary>
    /// <param name="dateTime">
    /// The date time to convert.
    /// </param>
    /// <returns>
    /// The universal time value.
    /// </returns>
    private DateTime ConvertTimeToUtc(DateTime dateTime)
    {
        // Times from older devices are taken as device-local and converted. Other times are only
        // marked as UTC, with no shift.
        var correctedTime = this.isVersionWithLocalTime.Value
                                ? TimeZoneInfo.ConvertTimeToUtc(dateTime, this.timeZone.Value)
                                : DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);

        return correctedTime;
    }

    /// <summary>
    /// Converts a specified <paramref name="value"/> to the time string.
    /// </summary>
    /// <param name="value">
    /// The time value to convert.
    /// </param>
    /// <returns>
    /// The time string.
    /// </returns>
    private string TimeToTimeString(DateTime value)
    {
        DateTime correctedTime = this.ToDeviceTime(value);
        // ReSharper disable once StringLiteralTypo
        string timeString = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-ddTHH:mm:ssZ}", correctedTime);
        return timeString;
    }

    /// <summary>
    ///     Gets the time zone.
    /// </summary>
    /// <returns>
    /// The time zone info.
    /// </returns>
    private TimeZoneInfo GetTimeZoneInfo()
    {
        // A null or empty reply falls back to the computer's local time zone.
        string timeZoneInfo = HttpRequestExecutor.ExecuteGetRequest(this.cgiCommandExecutor, this.conParams, this.TimeZonePath);
        if (string.IsNullOrEmpty(timeZoneInfo))
        {
            Logger.ThrottledInfo(
                "Couldn't determine a time zone of the device. The computer local time zone will be use. {C4DA64EA-30A4-41D0-96FF-8E22D144119C}",
                string.Empty,
                false);
            return TimeZoneInfo.Local;
        }

        TimeSpan offsetTimeSpan = ParseTimeZoneOffset(timeZoneInfo);
        // The custom zone has a fixed offset and no daylight saving rules.
        return TimeZoneInfo.CreateCustomTimeZone("0", offsetTimeSpan, string.Empty, string.Empty);
    }

    /// <summary>
    /// Parses an offset <see cref="TimeSpan"/> from the specified time zone info.
    /// </summary>
    /// <param name="timeZoneInfo">
    /// The time zone info.
    /// </param>
    /// <returns>
    /// The <see cref="TimeSpan"/>.
    /// </returns>
    internal static TimeSpan ParseTimeZoneOffset(string timeZoneInfo)
    {
        Match match = TimeZoneRegex.Match(timeZoneInfo);
        string timeZoneHoursOffsetString = match.Groups["timeZoneHoursOffset"].Value;
        // The device offset is inverted to get the UTC offset, and the minutes get the same sign
        // as the hours. For example, "CST-8:00" gives +8:00, and "CST+5:30" gives -5:30. If
        // nothing matches, the hour group is empty and int.Parse throws.
        int hourOffset = -int.Parse(timeZoneHoursOffsetString);
        string timeZoneMinutesOffsetString = match.Groups["timeZoneMinutesOffset"].Value;
        int minuteOffset = int.Parse(timeZoneMinutesOffsetString);
        if (!timeZoneHoursOffsetString.StartsWith("-"))
        {
            minuteOffset = -minuteOffset;
        }

        return new TimeSpan(0, hourOffset, minuteOffset, 0);
    }

    /// <summary>
    /// Tries to parse the specified <paramref name="responseString"/> and convert it to <see cref="XDocument"/>.
    /// </summary>
    /// <param name="responseString">
    /// The response string.
    /// </param>
    /// <param name="document">
    /// The parsed document.
    /// </param>
    /// <returns>
    /// <c>true</c> if the <paramref name="responseString"/> is parsed successfully;
    ///     <c>false</c>
    ///     otherwise.
    /// </returns>
    private static bool TryParseResponseDocument(string responseString, out XDocument document)
    {
        document = null;

        // A null or empty response is reported as a parse failure without logging.
        if (string.IsNullOrEmpty(responseString))
        {
            return false;
        }

        try
        {
            document = XDocument.Parse(responseString);
            return true;
        }
        catch (System.Xml.XmlException exception)
        {
            Logger.ThrottledDebugException(
                "Couldn't parse xml document from archive fragments portion response. {69E375D7-1B65-4D2B-8B5B-3F5BFA7F19A9}",
                exception,
                string.Empty,
                false);
        }

        return false;
    }

    /// <summary>
    /// Gets the response status string.
    /// </summary>
    /// <param name="responseDocument">
    /// The response document.
    /// </param>
    /// <param name="responseNamespace">
    /// The response namespace.
    /// </param>
    /// <returns>
    /// The status string.
    /// </returns>
    private static string GetResponseStatusString(XDocument responseDocument, XNamespace responseNamespace)
    {
        XElement responseStatusElement = responseDocument.Descendants(responseNamespace + "responseStatusStrg").FirstOrDefault();
        return responseStatusElement?.Value;
    }

    /// <summary>
    /// Converts a specified <paramref name="value"/> to the equivalent <see cref="DateTime"/> value.
    /// </summary>
    /// <param name="value">
    /// The time value to convert.
    /// </param>
    /// <returns>
    /// The <see cref="DateTime"/>.
    /// </returns>
    private static DateTime ParseTimeString(string value)
    {
        // The "Z" suffix is removed so the parsed value has an unspecified kind. ConvertTimeToUtc
        // then decides how to interpret it.
        value = value.Replace("Z", string.Empty);
        DateTime result = DateTime.Parse(value, DateTimeFormatInfo.InvariantInfo);
        return result;
    }
}
