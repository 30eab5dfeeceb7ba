/*
 * Registers a multichannel device type with a plugin host and supplies the classes that play its
 * archived streams and list its recorded fragments. The registrar builds a type descriptor whose
 * camera-service factory maps stream types to stream classes. The archive streams and fragment
 * providers each own an ArchiveQueryBase2 or StartTimeArchiveQuery, which posts an XML time search
 * to the device, reads the device time zone from a GetDateAndTime response, and turns the returned
 * items into merged UTC fragments. Media paths convert the requested UTC start into device-local
 * time, so every path build and every fragment query sends a fresh time-zone request to the
 * device.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Cgi;
using ArchiveStreamBase2 = ArchiveFrameSourceBase;
using ArchiveStreamBase = ArchiveFrameSourceBase;
using RtspRequestBase = RtspPlayRequest;
using CgiQueryParameters = IPlayRange;
using VerificationStrategyBase = EnumPriorityVerificator;
using StringHttpRequestSerializer = WebRequestData;

/// <summary>
/// Holds the single entry point that registers this device type and its media streams with the
/// host.
/// </summary>
public static class MultiChanDeviceRegistrar
{
    /// <summary>
    /// Registers the type descriptor first and then the H.264 and MJPEG RTSP media streams under
    /// the same guid, so both registrations are tied to one type.
    /// </summary>
    public static void RegisterCameraType(IPluginHost privateHost, Guid briteVioevTypeGuid, string brandName, string modelName)
    {
        // Recordings live on the device, playback is offered only at speed 1.0, and one external
        // port descriptor is declared.
        DevType_RegInfo briteVioevTypeInfo =
            new DevType_RegInfo
            {
                DeviceTypeGuid = briteVioevTypeGuid,
                DevTypeBrandName = brandName,
                DevTypeModelName = modelName,
                Capabilities = ( DevType_Capabilities.HttpAddressable |
                                DevType_Capabilities.Can_SetNetParam |
                                DevType_Capabilities.DeviceParamsSupport |
                                DevType_Capabilities.HasMediaStreams ),
                StorageType = DeviceStorageType.OnDevice,
                ArchivePlaybackSpeeds = new[] { 1.0 },
                ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
                                                 {
                                                     NetworkPortCatalog.DefaultPortDescriptor
                                                 },
                GetCameraService = ( commonConnectionParameters, subStreamParameters ) =>
                                   {
                                       // The factory runs for each camera service the host asks
                                       // for; both live primary types use the live sub-stream
                                       // class, archive playback uses ArchiveMainStream, and
                                       // fragment listings go through ArchiveFragmentProxy.
                                       CameraService cameraService =
                                           new CameraService(commonConnectionParameters,
                                                             subStreamParameters)
                                           {
                                               AnalystControllerSource =
                                                   new ArchiveFragmentProxy(commonConnectionParameters),
                                               StreamClasses =
                                                   {
                                                       [ChannelStreamTypes.Primary] =
                                                           typeof(NvrLiveSubStream),
                                                       [ChannelStreamTypes.PrimarySecondary] =
                                                           typeof(NvrLiveSubStream),
                                                       [ChannelStreamTypes.PrimaryArchive] =
                                                           typeof(ArchiveMainStream)
                                                   }
                                       };

                                       // The extra entries are added only when exactly two
                                       // sub-stream parameter sets arrive; with any other count
                                       // only the three base entries exist, and both extra entries
                                       // use the live sub-stream class.
                                       if ( subStreamParameters.Length == 2 )
                                       {
                                           cameraService.StreamClasses[ChannelStreamTypes.ExtraStream] =
                                               typeof(NvrLiveSubStream);

                                           cameraService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] =
                                               typeof(NvrLiveSubStream);
                                       }

                                       return cameraService;
                                   }
            };

        privateHost.RegisterDevType(briteVioevTypeInfo);

        MediaStreamRegistrationExtensions.RegisterMediaStreams(privateHost, briteVioevTypeGuid,
                                                  new[]
                                                  {
                                                      VideoStreamFormats.H264, VideoStreamFormats.MJPEG
                                                  },
                                                  NetworkConnectionTypes.Rtsp,
                                                  new MediaStream_Capabilities
                                                  {
                                                      SupportedStreamTypes = ( ChannelStreamTypes.Primary |
                                                          ChannelStreamTypes.ExtraStream |
                                                          ChannelStreamTypes.ExtraArchiveStream |
                                                          ChannelStreamTypes.PrimarySecondary |
                                                          ChannelStreamTypes.PrimaryArchive )
                                                  });
    }
}

/// <summary>
/// Plays archived main-stream video over RTSP, building its path from device-local time and listing
/// fragments through a StartTimeArchiveQuery.
/// </summary>
class ArchiveMainStream : ArchiveStreamBase2
{
    readonly ArchiveQueryBase2 m_mideDorArchiveSource;
    public ArchiveMainStream(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
        : base(conParams, archiveSubParams)
    {
        // StartTimeArchiveQuery reads each fragment's length from the seconds attribute of its
        // starttime element, not from a separate element.
        m_mideDorArchiveSource = new StartTimeArchiveQuery(ConParams);
        // The video format its archive base chose (named nowhere here): H.264, as DayArchiveStream below sets it.
        StreamOptions4.VideoFormat = VideoStreamFormats.H264;
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        // Forces speed 1.0 before the base opens the stream, matching the only speed the
        // registration advertises.
        ArchiveSubParams.Speed = 1.0;
        return base.OpenStream(cancellationToken);
    }

    /// <summary>
    /// Virtual so a subclass can swap the query client; both the media path and the fragment list
    /// go through it.
    /// </summary>
    protected virtual ArchiveQueryBase2 QueryClient => m_mideDorArchiveSource;

    protected override string GetMediaPath()
    {
        // Each call makes an HTTP request for the device zone; if that fails the host's local zone
        // is used instead.
        TimeZoneInfo timeZoneInfo = QueryClient.GetDeviceTimeZoneInfo();
        DateTime localArchiveStart = TimeZoneInfo.ConvertTimeFromUtc(ActualStartTime, timeZoneInfo);
        // The cast truncates, so a span of 299.7 seconds gives timelen=299.
        int durationSeconds = ( int )( ActualEndTime - ActualStartTime ).TotalSeconds;

        // Example: start 10:00 UTC, end 10:05 UTC, device offset +02:00, channel 3 gives chID=3,
        // time=12:00:00 and timelen=300.
        string archiveUri = $"/chID={ConParams.ChannelNum}&date={localArchiveStart.ToString("yyyy-MM-dd")}&time={localArchiveStart.ToString("HH:mm:ss")}&timelen={durationSeconds}&streamType=main";

        return archiveUri;
    }

    protected override RtspConnectionBase CreateTcpTransport(ArchiveStreamSettings settings)
    {
        NptRangeProvider rangeProvider = new NptRangeProvider();
        // The scale string matches GetScale, and the range comes from NptRangeProvider, which
        // ignores the requested times.
        return new RtspRequestBase(settings, tcpClientFactory, ActualStartTime, ActualEndTime, "1.000", null, rangeProvider);
    }

    protected override List<ArchiveFragment> GetArchiveFragments(DateTime startTime, DateTime endTime)
    {
        return QueryClient.QueryArchiveFragments(startTime, endTime);
    }

    protected override TimeSpan GetFrameDuration()
    {
        // Each frame is counted as one second long.
        return TimeSpan.FromSeconds(1);
    }

    protected override int GetTcpPort()
    {
        // The RTSP port is fixed at 554 and not read from the connection parameters.
        return 554;
    }

    protected override string GetScale()
    {
        return "1.000";
    }

    /// <summary>
    /// Adds the base's current offset in milliseconds to the start, so an offset of 1500 gives
    /// start plus 1.5 seconds; it logs on every call.
    /// </summary>
    protected virtual DateTime GetElapsedTime()
    {
        double frameElapsedMs = CurrentOffsetMs * 1d;

        Logger.Log($"ElapsedFrameTime={frameElapsedMs}");

        return ActualStartTime.AddMilliseconds(frameElapsedMs);
    }
}

/// <summary>
/// Serves fragment lists for the camera service; each call queries the device afresh through a
/// StartTimeArchiveQuery.
/// </summary>
class ArchiveFragmentProxy : ArchiveProviderBase
{
    readonly ArchiveQueryBase2 m_archiveSource;

    public ArchiveFragmentProxy(ConnectionParameters conParams) : base(conParams)
    {
        m_archiveSource = new StartTimeArchiveQuery(conParams);
    }

    public override List<ArchiveFragment> GetArchiveFragments(DateTime startTime, DateTime endTime)
    {
        return m_archiveSource.QueryArchiveFragments(startTime, endTime);
    }
}

/// <summary>
/// Reads durations shaped like &lt;starttime seconds="600"&gt;, keeping the base's start-time
/// reading.
/// </summary>
class StartTimeArchiveQuery : ArchiveQueryBase2
{
    public StartTimeArchiveQuery(ConnectionParameters parameters) : base(parameters) { }

    protected override bool TryReadSeconds(XElement item, XNamespace ns, out int duration)
    {
        duration = 0;

        XElement startTimeElem = item.Descendants(ns + StartTimeName).FirstOrDefault();
        XAttribute secondsAttribute = startTimeElem?.Attribute(SecondsName);

        // A missing element, a missing attribute or a non-integer value yields false with duration
        // 0, so ReadDurationSeconds returns empty and the item is skipped.
        bool res = secondsAttribute != null &&
                   int.TryParse(secondsAttribute.Value, out duration);

        return res;
    }
}

/// <summary>
/// Supplies a fixed open-ended RTSP range; the real start time travels in the media path instead.
/// </summary>
class NptRangeProvider : CgiQueryParameters
{
    public string FormatRange()
    {
        return "npt=1.000-";
    }
}

/// <summary>
/// Admits a discovered device when IntParser.ContainsIC finds "RNE" in its model name, clearing its
/// ONVIF flag before allowing it; every other model is denied.
/// </summary>
class DevTypeInfoMideDorMultichannelCameraBuilder : VerificationStrategyBase
{
    public DevTypeInfoMideDorMultichannelCameraBuilder(Enum notificationKey) : base(notificationKey) { }

    public override VerificationType IdentifyDevice(DeviceInformation deviceInformation)
    {
        if ( IntParser.ContainsIC(deviceInformation.ModelName, "RNE") )
        {
            deviceInformation.SupportsOnvif = false;
            return VerificationType.Allowed;
        }

        return VerificationType.Denied;
    }
}

static class DaylightSwitchParser
{
    /// <summary>
    /// Returns true only when the response reports daylight switching as enabled and a matching
    /// system zone with a rule covering dateTime is found; on every false path the caller falls
    /// back to the plain offset.
    /// </summary>
    public static bool TryParseDaylightSwitch(string m_getDateAndTimeResponse, int hours, int minutes, DateTime dateTime, out TimeSpan outTimeSpan)
    {
        outTimeSpan = default(TimeSpan);
        try
        {
            // The greedy capture runs to the last closing tag on the same line, and only the text
            // "true" in any letter case counts as enabled, so " true " with spaces fails.
            Regex regex = new Regex("<daylightSwitch.+?>(?<isDaylightSwitchEnabled>.*)</daylightSwitch>");
            Match match = regex.Match(m_getDateAndTimeResponse);
            if ( !match.Success )
            {
                return false;
            }

            string isDaylightSwitchEnabled = match.Groups["isDaylightSwitchEnabled"].Value;
            bool isDaylightEnabled = isDaylightSwitchEnabled.ToLowerInvariant() == "true";

            if ( !isDaylightEnabled )
            {
                return false;
            }

            // Hours and minutes arrive already signed by the caller, so 1 and 0 mean +01:00.
            TimeSpan timeSpanoffsetFromUtc = new TimeSpan(0, hours, minutes, 0);

            // Takes the first host system zone with that base offset that observes daylight
            // saving, so its rules come from the host's zone list and not from the device.
            TimeZoneInfo deviceTimeZoneInfo =
                TimeZoneInfo.GetSystemTimeZones()
                            .Where(x => timeSpanoffsetFromUtc.Equals(x.BaseUtcOffset))
                            .FirstOrDefault(x => x.SupportsDaylightSavingTime);

            // The rule must strictly bracket dateTime; a null zone makes the whole chain null and
            // the method returns false.
            TimeZoneInfo.AdjustmentRule adjusmentRule =
                deviceTimeZoneInfo?.GetAdjustmentRules()
                                  .Where(b => b.DateStart < dateTime)
                                  .FirstOrDefault(b => b.DateEnd > dateTime);

            if ( adjusmentRule == null )
            {
                return false;
            }

            // Example: base +01:00 with a one-hour delta gives +02:00 while daylight time is in
            // effect and +01:00 otherwise, and both cases return true.
            bool daylightTimeEnabledNow = deviceTimeZoneInfo.IsDaylightSavingTime(dateTime);
            if ( daylightTimeEnabledNow )
            {
                outTimeSpan = deviceTimeZoneInfo.BaseUtcOffset + adjusmentRule.DaylightDelta;
                return true;
            }

            outTimeSpan = deviceTimeZoneInfo.BaseUtcOffset;
            return true;
        }
        catch ( Exception e )
        {
            Logger.LogException(e, "An error occured while parse daylight switch.");
            return false;
        }
    }
}

/// <summary>
/// Queries a device for recorded fragments by time range and converts between device-local and UTC
/// time for that search.
/// </summary>
class ArchiveQueryBase2
{
    protected const string SecondsName = "seconds";
    protected const string StartTimeName = "starttime";

    /// <summary>
    /// The placeholders take start and end in device-local time; the default namespace set here is
    /// the one ParseArchiveFragments reads from the root.
    /// </summary>
    const string m_searchByTimeTemplate =
        "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" +
        "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<config version=\"1.0\" xmlns=\"http://www.ipc.com/ver10\">\r\n" +
        "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<search>\r\n" +
        "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<starttime type=\"string\">{0}</starttime>\r\n" +
        "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t<endtime type=\"string\">{1}</endtime>\r\n" +
        "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t</search>\r\n" +
        "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t</config>";

    const string m_defaultDateTimeFormat = "yyyy-MM-dd HH:mm:ss";
    const string m_GetDateAndTimeCgi = "/GetDateAndTime";

    readonly ConnectionParameters m_connectionParameters;
    readonly string m_dateTimeFormat;

    public ArchiveQueryBase2(ConnectionParameters connectionParameters)
    {
        m_connectionParameters = connectionParameters;
        m_dateTimeFormat = m_defaultDateTimeFormat;
    }

    /// <summary>
    /// Lets subclasses use another format, which is applied both when sending the search and when
    /// parsing returned start times.
    /// </summary>
    protected ArchiveQueryBase2(ConnectionParameters connectionParameters, string dateTimeFormat)
    {
        m_connectionParameters = connectionParameters;
        m_dateTimeFormat = dateTimeFormat;
    }

    /// <summary>
    /// Converts the UTC bounds to device time for the request, then filters the parsed results
    /// against the original UTC bounds; ConvertTimeFromUtc throws ArgumentException for a
    /// Local-kind input.
    /// </summary>
    public virtual List<ArchiveFragment> QueryArchiveFragments(DateTime startTime, DateTime endTime)
    {
        TimeZoneInfo deviceTimeZoneInfo = GetDeviceTimeZoneInfo();

        DateTime localStartTime = TimeZoneInfo.ConvertTimeFromUtc(startTime, deviceTimeZoneInfo);
        DateTime localEndTime = TimeZoneInfo.ConvertTimeFromUtc(endTime, deviceTimeZoneInfo);

        string searchByTimeResponse = PostSearchRequest(m_searchByTimeTemplate, m_dateTimeFormat,
                                                        localStartTime, localEndTime);

        // A null or empty response gives an empty list rather than an exception.
        if ( string.IsNullOrEmpty(searchByTimeResponse) )
            return new List<ArchiveFragment>();

        List<ArchiveFragment> res = ParseArchiveFragments(searchByTimeResponse, startTime, endTime, deviceTimeZoneInfo);
        return res;
    }

    /// <summary>
    /// Builds a fixed-offset zone from the device response on every call, and falls back to the
    /// host's local zone with a throttled error when the download or parse fails.
    /// </summary>
    public TimeZoneInfo GetDeviceTimeZoneInfo()
    {
        TimeSpan timeZoneOffset = default(TimeSpan);

        bool downloaded = TryDownloadGetTimeZoneString(out string timeZoneString);
        bool parsed = false;
        if ( downloaded )
        {
            parsed = GetTimeZoneOffset(timeZoneString, out timeZoneOffset);
        }

        if ( downloaded & parsed )
        {
            // The custom zone has no adjustment rules, so any daylight shift is baked in as of the
            // call time and applied unchanged to every archive time converted with it.
            return TimeZoneInfo.CreateCustomTimeZone("0", timeZoneOffset, string.Empty, string.Empty);
        }

        s_logger.ThrottledError("TimeZoneError", "Could not to get device time zone. The local time zone will be used.", false);
        return TimeZoneInfo.Local;
    }

    /// <summary>
    /// Malformed XML makes XDocument.Parse throw, and nothing here catches it, so the exception
    /// reaches QueryArchiveFragments' caller.
    /// </summary>
    protected internal List<ArchiveFragment> ParseArchiveFragments(string responseString,
                                                                   DateTime startTime,
                                                                   DateTime endTime,
                                                                   TimeZoneInfo deviceTimeZoneInfo)
    {
        List<ArchiveFragment> res = new List<ArchiveFragment>();

        XDocument xD1 = XDocument.Parse(responseString);
        XNamespace ns = xD1.Root?.GetDefaultNamespace();

        IEnumerable<XElement> searchByTime = xD1.Descendants(ns + "item");

        foreach ( XElement xElement in searchByTime )
        {
            string localDateStartTime = ReadStartTime(xElement, ns);
            string secondsDur = ReadDurationSeconds(xElement, ns);

            // Items without a start time or a readable duration are skipped rather than failing
            // the parse.
            if ( string.IsNullOrEmpty(localDateStartTime) || string.IsNullOrEmpty(secondsDur) )
            {
                continue;
            }

            // ParseExact throws on a start time that does not fit the format, so one bad item
            // fails the whole parse.
            DateTime dateStartTime = ConvertStringToUtcTime(localDateStartTime, deviceTimeZoneInfo, m_dateTimeFormat);
            DateTime dateEndTime = dateStartTime.AddSeconds(Convert.ToDouble(secondsDur));

            // Fragments that merely touch the range are kept: for a 10:00–11:00 range, an item
            // from 09:30 lasting 1800 seconds ends at 10:00 and stays.
            if ( dateStartTime > endTime || dateEndTime < startTime )
                continue;

            ArchiveFragment newArchiveFragment = new ArchiveFragment(dateStartTime, dateEndTime);

            // Fragments longer than 30 days are dropped with a throttled log line.
            if ( newArchiveFragment.Duration > TimeSpan.FromDays(30) )
            {
                s_logger.ThrottledInfo("Archive fragment too big duration", "Archive fragment duration more than 30 days.", false);
                continue;
            }

            res.Add(newArchiveFragment);
        }

        // Overlapping fragments are merged in the same list that is returned.
        ArchiveFragmentMerger.MergeOverlapping(res);

        return res;
    }

    protected internal virtual bool GetTimeZoneOffset(string responseString, out TimeSpan timeZoneOffsetToUtc)
    {
        timeZoneOffsetToUtc = default(TimeSpan);
        // For a value such as "GMT+08:00" the lazy prefix stops before "+", hours capture "08" and
        // minutes "00"; with no match the method returns false.
        Match match = m_getDateAndTimeRegex.Match(responseString);
        if ( !match.Success )
        {
            return false;
        }

        Group timeZoneHoursOffsetGroup = match.Groups["timeZoneHoursOffset"];
        Group timeZoneMinutesOffsetGroup = match.Groups["timeZoneMinutesOffset"];

        string hoursString = timeZoneHoursOffsetGroup.Value;
        int hours = int.Parse(hoursString);
        // This inverts the sign the device reports, so "-5" becomes an offset of +5 hours. Minutes
        // take the sign of the hours, so "3:30" makes TimeSpan(0, -3, -30, 0), which is -03:30.
        hours *= -1;

        int minutes = 0;
        // Minutes take the opposite sign to the reported hours: "-5:30" gives hours 5 and minutes
        // +30, an offset of +05:30.
        if ( timeZoneMinutesOffsetGroup.Success )
        {
            int.TryParse(timeZoneMinutesOffsetGroup.Value, out minutes);
            minutes = Math.Abs(minutes) * (hoursString.StartsWith("-", StringComparison.Ordinal) ? 1 : -1);
        }

        // The daylight decision uses the current moment, not the archive times being converted.
        DateTime dateTime = DateTime.Now;

        // When daylight switching applies, its offset replaces the plain one.
        if ( DaylightSwitchParser.TryParseDaylightSwitch(responseString, hours, minutes, dateTime, out timeZoneOffsetToUtc) )
        {
            return true;
        }

        // Past a regex match the method always returns true, so failure means only a response the
        // regex cannot match.
        timeZoneOffsetToUtc = new TimeSpan(0, hours, minutes, 0);
        return true;
    }

    /// <summary>
    /// The default duration reader expects a seconds element under the item.
    /// </summary>
    protected virtual bool TryReadSeconds(XElement item, XNamespace ns, out int duration)
    {
        duration = 0;

        XElement secondsElem = item.Descendants(ns + SecondsName).FirstOrDefault();

        bool res = secondsElem != null &&
                   int.TryParse(secondsElem.Value, out duration);

        return res;
    }

    protected virtual string ReadStartTime(XElement item, XNamespace ns)
    {
        XElement startTimeElem =
            item.Descendants(ns + StartTimeName).FirstOrDefault();

        string res = startTimeElem != null ? startTimeElem.Value : string.Empty;

        return res;
    }

    /// <summary>
    /// Empty output marks a missing or unreadable duration, which ParseArchiveFragments treats as a
    /// skip.
    /// </summary>
    protected virtual string ReadDurationSeconds(XElement item, XNamespace ns)
    {
        string res = TryReadSeconds(item, ns, out int duration) ? duration.ToString() : string.Empty;

        return res;
    }

    /// <summary>
    /// Posts the filled template as UTF-8 with Basic authentication to
    /// SearchByTime/&lt;channel&gt;, so channel 3 posts to "SearchByTime/3".
    /// </summary>
    protected string PostSearchRequest(string requestStringTemplate, string dateTimeFormat, DateTime startTime, DateTime endTime)
    {
        string requestString = string.Format(requestStringTemplate, startTime.ToString( dateTimeFormat ), endTime.ToString( dateTimeFormat ));
        string cgiAddress = $"SearchByTime/{m_connectionParameters.ChannelNum}";
        RequestSettings request = new RequestSettings(m_connectionParameters, cgiAddress);

        request.SetAuthenticationType(WebRequestAuthenticationType.Basic);
        StringHttpRequestSerializer serializer = new StringHttpRequestSerializer(requestString, Encoding.UTF8);

        string responseString = HttpRequestExecutor.ExecutePostRequestBody(s_requestSender, request, serializer);

        return responseString;
    }

    /// <summary>
    /// A null or empty reply counts as a failed download.
    /// </summary>
    bool TryDownloadGetTimeZoneString(out string timeZoneString)
    {
        timeZoneString = HttpRequestExecutor.ExecuteGetRequest(s_requestSender, m_connectionParameters, m_GetDateAndTimeCgi);

        return !string.IsNullOrEmpty(timeZoneString);
    }

    /// <summary>
    /// The parsed value is Unspecified-kind, so ConvertTimeToUtc reads it as time in the given
    /// zone.
    /// </summary>
    static DateTime ConvertStringToUtcTime(string dateTimeString, TimeZoneInfo timeZoneInfo, string dateTimeFormat)
    {
        DateTime parsedTime = DateTime.ParseExact(dateTimeString, dateTimeFormat, CultureInfo.InvariantCulture);
        DateTime utcTime = TimeZoneInfo.ConvertTimeToUtc(parsedTime, timeZoneInfo);

        return utcTime;
    }

    /// <summary>
    /// Static, so every instance and channel shares one throttling state for these messages.
    /// </summary>
    static readonly RateLimitedLogger
        s_logger = new RateLimitedLogger(30000, false);

    static readonly Regex m_getDateAndTimeRegex =
        new Regex("<timeZone.+?>.+?\\+?(?<timeZoneHoursOffset>\\-?\\d+)(:(?<timeZoneMinutesOffset>\\-?\\d{2}))?",
                  RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    /// <summary>
    /// One static client serves requests for all instances and channels.
    /// </summary>
    static readonly CgiWebClient s_requestSender = new CgiWebClient(false);
}

/// <summary>
/// Fragment provider whose query reads durations from separate seconds elements.
/// </summary>
class MideDorArchiveSourceProvider : ArchiveProviderBase
{
    readonly ArchiveQueryBase2 m_archiveSource;

    public MideDorArchiveSourceProvider(ConnectionParameters conParams) : base(conParams)
    {
        m_archiveSource = new ArchiveQueryBase2(conParams);
    }

    public override List<ArchiveFragment> GetArchiveFragments(DateTime startTime, DateTime endTime)
    {
        return m_archiveSource.QueryArchiveFragments(startTime, endTime);
    }
}

/// <summary>
/// Archive stream that always asks the device for one day of recording from the requested start.
/// </summary>
class DayArchiveStream : ArchiveStreamBase
{
    readonly ArchiveSubStreamParameters _archiveSubParams;
    protected readonly ArchiveQueryBase2 ArchiveQuery;

    protected DayArchiveStream(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
        : base(conParams, archiveSubParams)
    {
        _archiveSubParams = archiveSubParams;
        StreamOptions4.VideoFormat = VideoStreamFormats.H264;
        // The same query object builds the media path's time zone and lists fragments.
        ArchiveQuery = new ArchiveQueryBase2(conParams);
    }

    protected override string GetMediaPath()
    {
        int channelNum = ConParams.ChannelNum;
        // This uses the device's zone to build the URL date and time.
        DateTime localStart = TimeZoneInfo.ConvertTimeFromUtc(_archiveSubParams.StartTime, ArchiveQuery.GetDeviceTimeZoneInfo());
        string date = localStart.ToString("yyyy-MM-dd");
        string time = localStart.ToString("HH:mm:ss");

        // Example: channel 2 with a local start of 08:00 gives "/2/date=<local
        // date>&time=08:00:00&timelen=86400".
        string archiveUri = string.Format("/{0}/date={1}&time={2}&timelen={3}", channelNum, date, time, 86400);
        return archiveUri;
    }

    protected override List<ArchiveFragment> GetArchiveFragments(DateTime startTime, DateTime endTime)
    {
        return ArchiveQuery.QueryArchiveFragments(startTime, endTime);
    }

    protected override TimeSpan GetFrameDuration()
    {
        // As in ArchiveMainStream, each frame counts as one second and the stream uses port 554 at
        // scale 1.000.
        return TimeSpan.FromSeconds(1);
    }

    protected override int GetTcpPort()
    {
        return 554;
    }

    protected override string GetScale()
    {
        return "1.000";
    }
}
