/*
 * Retrieves recorded archive intervals from a device through its HTTP XML API and converts between
 * UTC and the device's fixed-offset clock. GetArchiveFragments first runs Initialize, which
 * fetches an authentication id, builds the authentication XML block that every later request
 * reuses, and reads the device's UTC offset. These values stay cached in fields until a CGI
 * command failure clears _initialized. A prepare call then returns an id for the requested period,
 * and GetAllFragments pages through the results, up to FragmentRequestLimit records per request,
 * until the device reports the list finished. While parsing, each new interval is trimmed or
 * dropped against the fragment collected just before it.
 */
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Exceptions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;

/// <summary>
/// Архив.
/// </summary>
internal class ArchiveFragmentsClient
{
    /// <summary>
    /// Sent as reqlenmax in both the prepare request and every page request.
    /// </summary>
    private const int FragmentRequestLimit = 40;   // size of custom archive fragment
    /// <summary>
    /// Device timestamps carry no offset; they are read and written as device-local time and
    /// converted with _timeZone.
    /// </summary>
    private const string RecTimeFormat = "yyyy-MM-ddTHH:mm:ss";
    /// <summary>
    /// Matches the raw response text, so the tags must appear exactly in this form with no
    /// whitespace or attributes between them.
    /// </summary>
    private static readonly Regex PrepareIdParser = new Regex(@"<preparerecdatainfo><id>(?<prepareId>\d+)</id></preparerecdatainfo>");
    /// <summary>
    /// Expects an offset such as +08:00: a sign is required, and hours and minutes are two digits
    /// each.
    /// </summary>
    private static readonly Regex TimeZoneParser = new Regex(@"<timezone>(?<sign>[+-]{1})(?<hours>\d{2}):(?<minutes>\d{2})</timezone>");
    /// <summary>
    /// Captures the raw text between the tags without trimming or XML unescaping.
    /// </summary>
    private static readonly Regex AuthIdParser = new Regex(@"<authenticationid>(?<authId>.*)</authenticationid>");

    private readonly CgiCommandExecutor _cgiCommandExecutor;
    private readonly ConnectionParameters _conParams;

    /// <summary>
    /// Set only after all three Initialize requests succeed, and reset on a
    /// CgiCommandExecutorException so the next call authenticates again.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// Authentication element placed inside contentroot of every POST; it holds the login, the
    /// password hash and the authentication id.
    /// </summary>
    private string _recXmlRootContent;
    private TimeZoneInfo _timeZone;

    public ArchiveFragmentsClient(ConnectionParameters conParams, CgiCommandExecutor cgiCommandExecutor)
    {
        _conParams = conParams;
        _cgiCommandExecutor = cgiCommandExecutor;
    }

    /// <summary>
    /// Takes and returns UTC times. Only CgiCommandExecutorException is caught, to log the HTTP
    /// status and force reinitialization before rethrowing. Parsing errors propagate unchanged and
    /// leave the cached state as it is.
    /// </summary>
    public List<ArchiveFragment> GetArchiveFragments(DateTime begin, DateTime end)
    {
        try
        {
            Initialize();
            int prepareId = PrepareFragmentsRequest(begin, end);
            List<ArchiveFragment> fragments = GetAllFragments(prepareId);
            return fragments;
        }
        catch (CgiCommandExecutorException conEx)
        {
            // A status can be logged only when the executor wrapped a WebException that carries a
            // response.
            var innerEx = conEx.InnerException as WebException;
            var response = innerEx != null ? innerEx.Response as HttpWebResponse : null;
            if (response != null)
            {
                HttpStatusCode code = response.StatusCode;
                Logger.LogDebug(string.Format("Device responded with status: {0}. Try reinitialize client.", code));
            }
            // Makes the next call repeat authentication and the time-zone lookup instead of
            // reusing the cached values.
            _initialized = false;
            throw;
        }
    }

    private void Initialize()
    {
        if (_initialized) return;

        // Order matters: the auth id is needed to build the root content, and the time-zone
        // request itself sends that root content.
        string authId = GetAuthenticationId();
        _recXmlRootContent = GetRecXmlRootContent(authId);
        _timeZone = GetDeviceTimeZone();
        _initialized = true;
    }

    /// <summary>
    /// The start index of each page is the number of fragments kept so far. For example, after a
    /// first page of 40 kept fragments, the next request asks from start 40. The loop ends only
    /// when the device reports isfinished true, omits it, or returns a document without a root.
    /// </summary>
    private List<ArchiveFragment> GetAllFragments(int prepareId)
    {
        var fragments = new List<ArchiveFragment>();

        int startFragmentId = 0;
        bool allFragmentsReceived = false;
        while (!allFragmentsReceived)
        {
            string restrinctedFragmentsResponse = GetRestrictedFragmentsResponse(prepareId, startFragmentId);
            ParseFragments(restrinctedFragmentsResponse, fragments, out allFragmentsReceived);
            startFragmentId = fragments.Count;
        }

        return fragments;
    }

    private string GetRestrictedFragmentsResponse(int prepareId, int start)
    {
        // Page request: the prepareId from the prepare call, the start offset, and the maximum
        // page length.
        string getfragrequest = @"<contentroot>" + _recXmlRootContent
            + @"<recdataparam version=""1.0"" xmlns=""http://www.kdvision.com/ver10/xmlschema"">"
                + string.Format("<id>{0}</id>", prepareId)
                + string.Format("<start>{0}</start>", start)
                + string.Format("<reqlenmax>{0}</reqlenmax>", FragmentRequestLimit)
            + @"</recdataparam></contentroot>";

        string response = HttpRequestExecutor.ExecutePostRequest(_cgiCommandExecutor, _conParams, "/kdsapi/rec/1/getrecdata", getfragrequest);
        return response;
    }

    /// <summary>
    /// Appends to the caller's list rather than replacing it. Records missing either time are
    /// ignored.
    /// </summary>
    private void ParseFragments(string rawResponse, List<ArchiveFragment> fragments, out bool allFragmentsReceived)
    {
        // <?xml version="1.0" encoding="UTF-8"?>
        // <root>
        //   <recdata>
        //     <begintime>2016-10-06T01:14:03</begintime>
        //     <endtime>2016-10-06T01:29:42</endtime>
        //   </recdata>
        //   <recdata>
        //     <begintime>2016-10-06T05:14:03</begintime>
        //     <endtime>2016-10-06T05:22:57</endtime>
        //   </recdata>
        //   <isfinished>false</isfinished>
        // </root>

        var xDoc = XDocument.Parse(rawResponse);

        // Treated as the end of paging, so GetAllFragments stops instead of repeating the same
        // request.
        if (xDoc.Root == null)
        {
            Logger.LogError(string.Format("Can not parse fragments response: {0}", rawResponse));
            allFragmentsReceived = true;
            return;
        }

        // Descendants finds recdata elements at any depth, not only direct children of root.
        var recElements = xDoc.Root.Descendants("recdata");

        foreach (XElement recElement in recElements)
        {
            XElement beginTime = recElement.Element("begintime");
            XElement endTime = recElement.Element("endtime");

            if (beginTime != null && endTime != null)
            {
                // ParseExact throws FormatException on any other layout, which aborts the whole
                // request.
                DateTime beginUTCTime = ConvertToUTCWithKedacomTimeZone(beginTime.Value, _timeZone);
                DateTime endUTCTime = ConvertToUTCWithKedacomTimeZone(endTime.Value, _timeZone);

                // не должно быть фрагментов с одинаковой датой.
                var lastFragment = fragments.LastOrDefault();
                if (lastFragment != null)
                {
                    // Only the last collected fragment is checked, so this relies on records
                    // arriving in time order. Example: if the previous fragment ends at 01:29:42,
                    // a record 01:20:00–01:29:42 is dropped.
                    if (lastFragment.EndTime >= endUTCTime)
                    {
                        continue;
                    }
                    if (lastFragment.EndTime >= beginUTCTime)
                    {
                        // Example: if the previous fragment ends at 01:29:42, a record
                        // 01:29:00–01:35:00 starts instead at 01:29:43, one second after that end.
                        beginUTCTime = lastFragment.EndTime.AddSeconds(1);
                    }
                }

                var archiveFragment = new ArchiveFragment(beginUTCTime, endUTCTime);
                fragments.Add(archiveFragment);
            }
        }

        // окончание фрагмента (вернулся последний фрагмент периода)
        XElement isfinished = xDoc.Root.Element("isfinished");
        if (isfinished == null)
        {
            // Without an isfinished element, paging stops.
            allFragmentsReceived = true;
            return;
        }

        // An unparsable value makes TryParse yield false, so paging continues with another
        // request.
        bool.TryParse(isfinished.Value, out allFragmentsReceived);
    }

    /// <summary>
    /// Converts the UTC period to device time and returns the id that later page requests refer to.
    /// It throws ParsingException if no id is found, and int.Parse throws if the digits overflow
    /// int.
    /// </summary>
    private int PrepareFragmentsRequest(DateTime begin, DateTime end)
    {
        string deviceBeginTime = ConvertUtcToKedacomTimeZone(begin, _timeZone);
        string deviceEndTime = ConvertUtcToKedacomTimeZone(end, _timeZone);
        string preparefragreq = @"<contentroot>" + _recXmlRootContent
               + @"<preparerecdataparam version=""1.0"" xmlns=""http://www.kdvision.com/ver10/xmlschema"">"
                   + string.Format("<begintime>{0}</begintime>", deviceBeginTime)
                   + string.Format("<endtime>{0}</endtime>", deviceEndTime)
                   + @"<rectype>all</rectype><recstartnum>0</recstartnum>"
                   + string.Format("<reqlenmax>{0}</reqlenmax>", FragmentRequestLimit)
               + @"</preparerecdataparam></contentroot>";
        string response = HttpRequestExecutor.ExecutePostRequest(_cgiCommandExecutor, _conParams, "/kdsapi/rec/1/preparegetrecdata", preparefragreq);
        Match m = PrepareIdParser.Match(response);
        if (!m.Success)
        {
            throw new ParsingException(string.Format("Can not parse prepare fragments response: {0}", response));
        }
        int prepareId = int.Parse(m.Groups["prepareId"].Value);
        return prepareId;
    }

    private TimeZoneInfo GetDeviceTimeZone()
    {
        string timeZoneRequest = @"<contentroot>" + _recXmlRootContent + @"</contentroot>";
        string response = HttpRequestExecutor.ExecutePostRequest(_cgiCommandExecutor, _conParams, @"/kdsapi/system/time/info", timeZoneRequest);
        Match m = TimeZoneParser.Match(response);
        if (!m.Success)
        {
            throw new ParsingException(string.Format("Can not parse time zone response: {0}", response));
        }
        bool isNegative = (m.Groups["sign"].Value == "-");
        int hours = int.Parse(m.Groups["hours"].Value);
        int minutes = int.Parse(m.Groups["minutes"].Value);
        // The sign is applied to both parts because TimeSpan adds them. Example: -03:30 gives -3
        // hours and -30 minutes, an offset of -3:30.
        int hourOffset = isNegative ? -hours : hours;
        int minuteOffset = isNegative ? -minutes : minutes;
        var kedacomTimeSpan = new TimeSpan(hourOffset, minuteOffset, 0);
        // The zone has no daylight rules, and the conversions use only its base offset.
        // CreateCustomTimeZone throws if the offset is beyond ±14 hours.
        TimeZoneInfo kedacomTimeZone = TimeZoneInfo.CreateCustomTimeZone("Kedacom Time Zone", kedacomTimeSpan, string.Empty, string.Empty);
        return kedacomTimeZone;
    }

    private string GetAuthenticationId()
    {
        // Plain GET without credentials. The returned id is mixed into the password hash and sent
        // back in every request.
        string response = HttpRequestExecutor.ExecuteGetRequest(_cgiCommandExecutor, _conParams, @"/kdsapi/link/authenticationid");
        Match m = AuthIdParser.Match(response);
        if (!m.Success)
        {
            throw new ParsingException(string.Format("Can not parse authentication id response: {0}", response));
        }
        string authId = m.Groups["authId"].Value;
        return authId;
    }

    private string GetRecXmlRootContent(string authId)
    {
        string passwordHash = CreatePasswordHash(_conParams.Login, _conParams.Password, authId);
        string recXmlRootContent = @"<authenticationinfo type=""7.0"">"
            + string.Format("<username>{0}</username>", _conParams.Login)
            + string.Format("<password>{0}</password>", passwordHash)
            + string.Format("<authenticationid>{0}</authenticationid>", authId)
            + @"</authenticationinfo>";
        return recXmlRootContent;
    }

    private static string CreatePasswordHash(string login, string passw, string authId)
    {
        string uncodedString = string.Format("{0},{1},{2}", login, passw, authId);
        // Hash input is login, password and auth id joined by commas. The MD5 result string is
        // lower-cased before Base64 encoding, so casing changes the hash sent.
        string uncodedHash = BasicAuthEncoder.ComputeMd5Hash(uncodedString).ToLower();
        string hash = BitConverterHelper.ToBase64Ascii(uncodedHash);
        return hash;
    }

    private static DateTime ConvertToUTCWithKedacomTimeZone(string str, TimeZoneInfo kedacomTimeZoneInfo)
    {
        // With no styles given, the parsed value has Kind Unspecified, which ConvertTimeToUtc
        // accepts with a custom source zone.
        var realDateTime = DateTime.ParseExact(str, RecTimeFormat, CultureInfo.InvariantCulture);
        DateTime utcTime = TimeZoneInfo.ConvertTimeToUtc(realDateTime, kedacomTimeZoneInfo);
        return utcTime;
    }

    private static string ConvertUtcToKedacomTimeZone(DateTime utc, TimeZoneInfo kedacomTimeZoneInfo)
    {
        // ConvertTimeFromUtc treats an Unspecified input as UTC and throws ArgumentException for a
        // Local-kind input.
        DateTime realTime = TimeZoneInfo.ConvertTimeFromUtc(utc, kedacomTimeZoneInfo);
        string formattedTimeString = realTime.ToString(RecTimeFormat, CultureInfo.InvariantCulture);
        return formattedTimeString;
    }
}
