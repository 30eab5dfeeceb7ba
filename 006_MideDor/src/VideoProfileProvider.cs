using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Basic.Utils.Cgi;
// Joined to 003's built SD-card archive bases: the archive stream = ArchivePlaybackSource, its records
// provider = FileDownloadPipeline, a downloaded record's reader =
// the file's HTTP response, the HTTP sender = CgiWebClient; a record (start, end, path, size)
// = RemoteFileInfo.
using ArchiveSubStreamBase = ArchivePlaybackSource;
using ArchiveRecordsProviderBase = FileDownloadPipeline;
using ArchiveRecordReaderBase = System.Net.WebResponse;
using HttpRequestSender = CgiWebClient;

public class VideoProfileProvider : CapabilitiesProviderBase
{
    private readonly Regex _profileRegex = new Regex(@"(?<Profile>Profile\d)", RegexOptions.Multiline | RegexOptions.IgnoreCase);
    private readonly Regex _enabledRegex = new Regex(@"EnabledAlias:((?<enableProfile>\d+)/?)+", RegexOptions.Multiline | RegexOptions.IgnoreCase);
    private readonly List<string> _enabledProfile = new List<string>();

    #region constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="VideoProfileProvider"/> class.
    /// </summary>
    public VideoProfileProvider(ConnectionParameters connectionParameters) : base(connectionParameters)
    {
    }

    #endregion

    #region Base class overrides

    /// <summary>
    /// Starts retrieving device capabilities.
    /// </summary>
    /// <returns>AsyncResult object to be used in EndGetProfileAliases.</returns>
    public override IAsyncResult BeginGetCapabilities(AsyncCallback callback, object state)
    {
        CgiRequest2 cgiRequest = new CgiRequest2(ConnectionParameters, "/httpapi?GetVideoProfileAlias");
        // The camera HTTP interface is reached with Basic authentication, as for every other
        // request in this file.
        cgiRequest.SetAuthenticationType(WebRequestAuthenticationType.Basic);
        WebRequest request = WebRequestFactory.CreateWebRequest(cgiRequest);
        // The response text is read in EndGetProfileAliases.
        return request.AsyncGetReadableStream(null, callback, state);
    }
    /// <summary>
    /// Ends retrieving device capabilities.
    /// </summary>
    /// <returns>Device capabilities.</returns>
    public override DeviceCapabilities EndGetCapabilities(IAsyncResult ar)
    {
        string result = ar.ReadResponseAsUtf8String();
        MatchCollection profiles = _profileRegex.Matches(result);
        Match enabledProfile = _enabledRegex.Match(result);
        // A repeated group keeps every capture, so "EnabledAlias:1/0/1" yields three captures in
        // order: "1", "0", "1".
        CaptureCollection enabled = enabledProfile.Groups["enableProfile"].Captures;
        _enabledProfile.Clear();
        for (int i = 0; i < profiles.Count && i < enabled.Count; i++)
        {
            // Each profile name is paired by position with the digit at the same index in the
            // EnabledAlias list; only a digit equal to 1 adds the profile. If the list is shorter
            // than the profile matches, the profiles without a digit are skipped.
            int e = Basic.ConvertHelper.StringToInt(enabled[i].Value, 0);
            if (e == 1)
            {
                // The list is an instance field, cleared at the start of each call so it holds
                // only the profiles of the current response.
                _enabledProfile.Add(profiles[i].Value);
            }
        }
        return new DeviceCapabilities(new List<string>(_enabledProfile));
    }

    #endregion
}

/// <summary>
/// Gets list of archive fragments.
/// </summary>
internal class ArchiveQueryAdapter : ArchiveProviderBase
{
    private readonly SdRecordingArchive _urlBuilder;

    /// <summary>
    /// Initializes a new instance of the <see cref="ArchiveQueryAdapter"/> class.
    /// </summary>
    /// <param name="conParams">Connection parameters.</param>
    public ArchiveQueryAdapter(ConnectionParameters conParams) :
        base(conParams)
    {
        _urlBuilder = new SdRecordingArchive(conParams);
    }

    #region Base class overrides

    /// <summary>
    /// Synchronously gets a list of local archive fragments.
    /// </summary>
    /// <param name="start">The start date/time.</param>
    /// <param name="end">The end date/time.</param>
    /// <returns>Archive fragments.</returns>
    public override List<ArchiveFragment> GetArchiveFragments(DateTime start, DateTime end)
    {
        return _urlBuilder.GetArchiveFragments(start, end);
    }

    #endregion
}

/// <summary>
/// Uses CGI commands to list and download archive files from SD card.
/// </summary>
internal class Cgi2Archive : ArchiveSubStreamBase
{
    public Cgi2Archive(ConnectionParameters conParams, ArchiveSubStreamParameters subParams) :
        base(conParams, subParams)
    {
    }

    #region Base class overrides

    protected override bool IsPositionFixed()
    {
        // Only the main stream is read from the card archive, so the position follows each fragment.
        return false;
    }

    /// <summary>
    /// Creates an object that handles file names and downloading files.
    /// </summary>
    public override ArchiveRecordsProviderBase CreateDownloader()
    {
        return new SdRecordingSource(conParams);
    }

    protected override ArchiveProviderBase CreateFragmentProvider()
    {
        return new ArchiveQueryAdapter(conParams);
    }

    protected override VideoCodec2 CreateFrameFilter()
    {
        // The flag passed here is false: the H.264 codec's NAL unit validation.
        return new H264VideoCodec(false);
    }

    /// <summary>
    /// Creates a parsed frame.
    /// </summary>
    protected override ArchiveReadSession CreateReadSession(IReferencedBytes frame)
    {
        return AviFile.Open(frame);
    }

    #endregion
}

internal class SdRecordingArchive
{
    private const int FragmentDurationMinutes = 5;

    private readonly CameraHttpClient2 _getter;

    public SdRecordingArchive(ConnectionParameters conParams)
    {
        _getter = new CameraHttpClient2(conParams);
    }

    public List<ArchiveFragment> GetArchiveFragments(DateTime start, DateTime end)
    {
        string response = ResponseDateRange(start, end);
        List<ArchiveFragment> fragment = ArchiveFragmentsGetter(response);
        return fragment;
    }

    public List<RemoteFileInfo> GetRecordingFiles(DateTime start, DateTime end)
    {
        string response = ResponseDateRange(start, end);
        List<RemoteFileInfo> fragment = ParseRecordingFiles(response);
        return fragment;
    }

    private string ResponseDateRange(DateTime fromDateToUtc, DateTime toDateToUtc)
    {
        // The range arrives as UTC and is converted to local time, because the camera query takes
        // local date and time.
        string urlDate = BuildRecordingQuery(fromDateToUtc.ToLocalTime(), toDateToUtc.ToLocalTime());
        string response = _getter.SendRequest(urlDate);
        return response;
    }

    internal static string BuildRecordingQuery(DateTime fromDateToLocal, DateTime toDateToLocal)
    {
        // Invariant culture keeps the slash and colon separators fixed whatever the machine
        // culture; date and time of each bound are formatted from the same value.
        string url = string.Format(CultureInfo.InvariantCulture, "/httpapi?GetSDRecordingFiles&startdate={0:yyyy/MM/dd}&starttime={1:HH:mm:ss}&enddate={2:yyyy/MM/dd}&endtime={3:HH:mm:ss}", fromDateToLocal, fromDateToLocal, toDateToLocal, toDateToLocal);
        return url;
    }

    private static readonly Regex StarTimeUriRegex =
        new Regex(@"path:(?<FilePath>(?<StartDateTime>[\d]{8}\/[\d]{6}).*\.AVI)");

    internal static List<ArchiveFragment> ArchiveFragmentsGetter(string response)
    {
        MatchCollection fileMatches = StarTimeUriRegex.Matches(response);
        var list = new List<ArchiveFragment>();
        foreach (Match m in fileMatches)
        {
            DateTime startFileAt = ParseDateTimeFromFileNameUtc(m);
            // The listing gives no end time, so every file is treated as lasting exactly five
            // minutes; a file starting 10:00:00 ends at 10:05:00.
            DateTime endFileAt = startFileAt.AddMinutes(FragmentDurationMinutes);
            var archiveFragment = new ArchiveFragment(startFileAt, endFileAt);
            list.Add(archiveFragment);
        }

        return list;
    }

    internal static List<RemoteFileInfo> ParseRecordingFiles(string response)
    {
        MatchCollection fileMatches = StarTimeUriRegex.Matches(response);
        var list = new List<RemoteFileInfo>();
        foreach (Match m in fileMatches)
        {
            DateTime startFileAt = ParseDateTimeFromFileNameUtc(m);
            DateTime endFileAt = startFileAt.AddMinutes(FragmentDurationMinutes);
            string filePath = m.Groups["FilePath"].Value;
            // The size is not known from the listing and is passed as -1.
            var fileInfo = new RemoteFileInfo(startFileAt, endFileAt, filePath, -1);
            list.Add(fileInfo);
        }

        return list;
    }

    private static DateTime ParseDateTimeFromFileNameUtc(Match nextFile)
    {
        string stDateTime = nextFile.Groups["StartDateTime"].Value;
        // The time in the file name is local time on this machine, converted to UTC so fragments
        // match the UTC range the caller asked for; a name that does not fit the format throws.
        DateTime storageCameraTimeLoc = DateTime.ParseExact(stDateTime, "yyyyMMdd/HHmmss", CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeLocal);
        return storageCameraTimeLoc.ToUniversalTime();
    }
}

internal class CameraHttpClient2
{
    private readonly ConnectionParameters _conParams;

    public CameraHttpClient2(ConnectionParameters conParams)
    {
        _conParams = conParams;
    }

    public string SendRequest(string url)
    {
        CgiRequest2 cgiRequest = new CgiRequest2(_conParams, url);
        cgiRequest.SetAuthenticationType(WebRequestAuthenticationType.Basic);
        WebRequest request = WebRequestFactory.CreateWebRequest(cgiRequest);
        // The call is synchronous and returns the response body as text.
        string response = RequestSender.DownloadString(request, null, null, null);
        return response;
    }

    /// <summary>
    /// One sender is shared by every client instance and thread, being static.
    /// </summary>
    private static readonly HttpRequestSender RequestSender = new HttpRequestSender();
}

/// <summary>
/// Download storage file.
/// </summary>
internal class SdRecordingDownloader
{
    private readonly ConnectionParameters _conParams;

    private readonly CameraHttpClient2 _getter;

    public SdRecordingDownloader(ConnectionParameters conParams)
    {
        _conParams = conParams;
        _getter = new CameraHttpClient2(conParams);
    }

    public ArchiveRecordReaderBase DownloadRecording(RemoteFileInfo fileInfo)
    {
        string urlForDownload = UrlToDownloadFilesFromHddCgi(fileInfo);
        string response = _getter.SendRequest(urlForDownload);
        // The second request fetches the copy saved under the local file name that the first
        // request passed as local_filename, so both names must come from the same start time.
        string urlToDownload = UniqueKey(fileInfo.StartTime);

        CgiRequest2 req = new CgiRequest2(_conParams, urlToDownload);
        req.SetAuthenticationType(WebRequestAuthenticationType.Basic);
        return WebRequestFactory.CreateWebRequest(req).GetResponse();
    }

    private static string UniqueKey(DateTime path)
    {
        string localFileName = FormatLocalFileName(path);
        string url = "/updownload/" + localFileName + "?ForceDownload";
        return url;
    }

    internal static string UrlToDownloadFilesFromHddCgi(RemoteFileInfo fragment)
    {
        string localFileName = FormatLocalFileName(fragment.StartTime);
        // Plus and slash in the camera path are percent-encoded so the path survives as one query
        // value; "20240101/120000+1.AVI" becomes "20240101%2f120000%2b1.AVI".
        string pathEscaped = fragment.FileName.Replace("+", "%2b").Replace("/", "%2f");
        string url = "/httpapi?GetSDRecordingFile&filename=" + pathEscaped + "&local_filename=" + localFileName;
        return url;
    }

    internal static string FormatLocalFileName(DateTime startTime)
    {
        // For a start time of 12:00:00 on 1 Jan 2024 this gives "20240101_12-00-00.AVI"; the name
        // depends only on the start time, so two records starting in the same second share it.
        return startTime.ToString("yyyyMMdd_HH-mm-ss.AVI", CultureInfo.InvariantCulture);
    }
}

internal class SdRecordingSource : ArchiveRecordsProviderBase
{
    private readonly SdRecordingArchive _urlBuilder;
    private readonly SdRecordingDownloader _downloaderRequestGetter;

    #region constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="SdRecordingSource"/> class.
    /// </summary>
    public SdRecordingSource(ConnectionParameters conParams)
    {
        _urlBuilder = new SdRecordingArchive(conParams);
        _downloaderRequestGetter = new SdRecordingDownloader(conParams);
    }

    #endregion

    #region Base class overrides

    protected override int GetChunkCount()
    {
        // The base's size hook: a downloaded file takes up to 60 MB.
        return 60;
    }

    protected override ArchiveRecordReaderBase OpenDownload(RemoteFileInfo fileInfo)
    {
        return _downloaderRequestGetter.DownloadRecording(fileInfo);
    }

    protected override List<RemoteFileInfo> GetFilesSince(DateTime fromDateToLocal)
    {
        // The query always ends at the current time, so each poll lists everything from the given
        // start up to now.
        List<RemoteFileInfo> fragment = _urlBuilder.GetRecordingFiles(fromDateToLocal, DateTime.Now);
        return fragment;
    }

    #endregion
}
