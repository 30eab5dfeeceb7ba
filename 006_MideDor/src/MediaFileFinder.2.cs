/*
 * Searches a device's recorded media files through mediaFileFind.cgi and turns the responses into
 * archive fragments. FindFragments opens a finder session on the device, walks the requested range
 * in one-day windows, and closes the session in a finally block, even if the search throws. Each
 * window sends findFile for that window and channel, then findNextFile for up to 100 records, and
 * ParseFragments reads the end time, file path and start time of each record. Times are sent and
 * parsed as local time and stored in fragments as UTC. GetFragments drops the paths for callers
 * that need times only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Basic.Device.Storage.Archive;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

internal class MediaFileFinder
{
    /// <summary>
    /// Reads the session id from the factory.create response, so result=123 gives 123.
    /// </summary>
    internal readonly Regex sessionIdPattern = new Regex(
        @"result=(?<id>\d+)",
        RegexOptions.IgnoreCase
        | RegexOptions.CultureInvariant );

    /// <summary>
    /// The fields must appear in the order EndTime, FilePath, StartTime, and each value is taken at
    /// a fixed width: 19 characters for a time in the yyyy-MM-dd HH:mm:ss form and exactly 62 for
    /// the path. Singleline lets the gaps between fields span line breaks.
    /// </summary>
    private static readonly Regex
        _fileInfoPattern = new Regex(
        @"EndTime=(?<endTime>.{19})(.*?)FilePath=(?<filePath>.{62})(.*?)StartTime=(?<startTime>.{19})",
        RegexOptions.IgnoreCase | RegexOptions.Singleline
        | RegexOptions.CultureInvariant );

    /// <summary>
    /// Gives the number of records returned in one findNextFile page.
    /// </summary>
    internal readonly Regex foundCountPattern = new Regex(
        @"found=(?<count>\d+)", RegexOptions.IgnoreCase
                                | RegexOptions.CultureInvariant );

    /// <summary>
    /// Matches Error anywhere in the response and in any case, so that word appearing in any field
    /// marks the whole response as failed.
    /// </summary>
    internal readonly Regex errorPattern = new Regex(
        @"Error",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant );

    private readonly ConnectionParameters _conParams;
    private readonly CameraWebClient _webClient;

    public MediaFileFinder(
        ConnectionParameters conParams )
    {
        _conParams = conParams;
        // Each finder owns its own client, unlike the static clients shared in the PTZ and
        // firmware classes.
        _webClient = new CameraWebClient();
    }

    public List<ArchiveFragment> GetFragments(
        DateTime start, DateTime end )
    {
        List<ArchiveFragmentWithMediaPathAndPort>
            frags = FindFragments( start, end );

        // Keeps only the start and end times, dropping the media path and port.
        return frags.Select( f => new ArchiveFragment( f.StartTime,
                                                       f.EndTime ) ).
            ToList();
    }

    public List<ArchiveFragmentWithMediaPathAndPort>
        FindFragments( DateTime start, DateTime end )
    {
        // The session is created before the try, so if creation throws there is no session to
        // close.
        int id = CreateFinder();

        try
        {
            // Both bounds are converted to local time because the query strings and the parsed
            // record times are all handled as local time.
            List<ArchiveFragmentWithMediaPathAndPort>
                fragments = SearchFragments(
                                            start.ToLocalTime(),
                                            end.
                                                ToLocalTime(),
                                            id );

            return fragments;
        }
        finally
        {
            CloseFinder( id );
        }
    }

    private string FindFiles( DateTime start,
                              DateTime end,
                              int id, int count )
    {
        string commandText = BuildFindFileCommand( start, end,
                                                   id );

        // The findFile response is discarded. Only the findNextFile response is returned and
        // parsed.
        HttpRequester.ExecuteGetRequest(_webClient,
                                        _conParams,
                                        commandText );

        commandText = String.Format(
                                    "/cgi-bin/mediaFileFind.cgi?action=findNextFile&object={0}&count={1}",
                                    id, count );

        return HttpRequester.ExecuteGetRequest(
                                               _webClient,
                                               _conParams,
                                               commandText );
    }

    private string BuildFindFileCommand( DateTime start,
                                         DateTime end,
                                         int id )
    {
        string[] files = new string[] { "dav", "mp4" };
        string sTime = FormatDateTime(start);
        string eTime = FormatDateTime(end);
        // ChannelNum 0 and 1 both map to channel 0. Any other value maps to ChannelNum - 1, so 3
        // becomes 2.
        int channelId = ( _conParams.ChannelNum == 0 )
                            ? 0
                            : ( int )_conParams.ChannelNum - 1;

        // Both file types, dav and mp4, are requested as Types[0] and Types[1].
        return String.Format(
                             "/cgi-bin/mediaFileFind.cgi?action=findFile&object={0}&condition.Channel={1}&condition.StartTime={2}&condition.EndTime={3}&condition.Types[0]={4}&condition.Types[1]={5}",
                             id, channelId, sTime, eTime, files[ 0 ],
                             files[ 1 ] );
    }

    private List<ArchiveFragmentWithMediaPathAndPort> SearchFragments(
        DateTime start, DateTime end, int id )
    {
        List<ArchiveFragmentWithMediaPathAndPort>
            frags = new List<ArchiveFragmentWithMediaPathAndPort>();

        // s is the start of the current window, and each pass of the loop moves it forward.
        DateTime s = start;

        while ( s < end )
        {
            // Windows are one day long and may run past end. A search from 10:00 Monday to 08:00
            // Wednesday queries Monday 10:00 to Tuesday 10:00, then Tuesday 10:00 to Wednesday
            // 10:00, and ParseFragments trims the results to the overall range.
            DateTime e = s.AddDays( 1 );
            string commandInfo = FindFiles( s, e, id,
                                            100 );

            // An error response skips that whole day window and moves on to the next one.
            if ( errorPattern.IsMatch( commandInfo ) )
            {
                s = e;
                continue;
            }

            // Records are filtered against the overall start and end, not against the current
            // window.
            frags.AddRange( ParseFragments( start, end,
                                            commandInfo ) );

            int count = ParseFoundCount(commandInfo);
            
            // A full page of 100 means more records may remain. The search resumes from the last
            // fragment's end, converted to local time to match s. Overlapping fragments can then be
            // added more than once.
            s = count == 100 && frags.Count > 0 && frags.Last().EndTime.ToLocalTime() > s
                    ? frags.Last().EndTime.ToLocalTime()
                    : e;
        }

        return frags;
    }

    internal List<ArchiveFragmentWithMediaPathAndPort>
        ParseFragments( DateTime start,
                        DateTime end,
                        string commandInfo )
    {
        List<ArchiveFragmentWithMediaPathAndPort> frags

            = new List<ArchiveFragmentWithMediaPathAndPort>();

        MatchCollection matches =
            _fileInfoPattern.Matches( commandInfo );

        foreach ( Match match in matches )
        {
            if ( match.Success && match.Groups[ "startTime" ].Success
                 &&
                 match.Groups[ "filePath" ].Success && match.Groups[
                                                                    "endTime" ].
                                                           Success )
            {
                DateTime
                    fragmentStart =
                        ParseDateTime(
                                      match.Groups[
                                                    "startTime" ].
                                          Value );

                string
                    filePath =
                        match.Groups[ "filePath" ].Value;

                DateTime
                    fragmentEnd =
                        ParseDateTime(
                                      match.Groups[
                                                    "endTime" ].
                                          Value );

                // Keeps records that overlap [start, end), so a record ending exactly at start or
                // beginning exactly at end is dropped. Both start and end are local here, matching
                // the Local kind of the parsed times.
                if ( start < fragmentEnd
                     && fragmentStart < end )
                {
                    // Times are stored as UTC, and every fragment gets port 554, the RTSP default.
                    ArchiveFragmentWithMediaPathAndPort
                        fragment = new ArchiveFragmentWithMediaPathAndPort(
                                                                           fragmentStart.ToUniversalTime(),
                                                                           fragmentEnd.ToUniversalTime(),
                                                                           filePath,
                                                                           554 );

                    frags.Add( fragment );
                }
            }
        }

        return frags;
    }

    private int ParseFoundCount( string commandInfo )
    {
        Match match = foundCountPattern.Match( commandInfo );
        // If found= is missing, the group value is empty and int.Parse throws FormatException.
        return int.Parse( match.Groups[ "count" ].Value );
    }

    private int CreateFinder()
    {
        string commandText = "/cgi-bin/mediaFileFind.cgi?action=factory.create";

        string responseText = HttpRequester.ExecuteGetRequest(
                                                              _webClient,
                                                              _conParams,
                                                              commandText );

        Match idMatch = sessionIdPattern.Match( responseText );

        // A response without result=<digits> ends the search with MediaFinderException before any
        // other request is sent.
        if ( !idMatch.Success )
        {
            throw new
                MediaFinderException(
                "Ошибка при поиске архивных фрагментов" );
        }

        int id = int.Parse( idMatch.Groups[ "id" ].Value );
        return id;
    }

    /// <summary>
    /// Sends close and then destroy. Destroy is sent even if close throws.
    /// </summary>
    private void CloseFinder( int id )
    {
        string commandText = String.Format(
                                           "/cgi-bin/mediaFileFind.cgi?action=close&object={0}",
                                           id );

        try
        {
            HttpRequester.ExecuteGetRequest(
                                            _webClient,
                                            _conParams,
                                            commandText );
        }
        finally
        {
            string commandText2 = String.Format(
                                                "/cgi-bin/mediaFileFind.cgi?action=destroy&object={0}",
                                                id );

            HttpRequester.ExecuteGetRequest(
                                            _webClient,
                                            _conParams,
                                            commandText2 );
        }
    }

    private static string FormatDateTime( DateTime dateTime )
    {
        // Writes the yyyy-MM-dd HH:mm:ss form that ParseDateTime reads back.
        return dateTime.ToString( "yyyy-MM-dd HH:mm:ss" );
    }

    private static DateTime ParseDateTime(
        string dateTimeString )
    {
        // AssumeLocal gives the result Local kind, so the later ToUniversalTime calls shift it by
        // this machine's UTC offset.
        return DateTime.ParseExact( dateTimeString, "yyyy-MM-dd HH:mm:ss",
                                    CultureInfo.InvariantCulture,
                                    DateTimeStyles.AssumeLocal );
    }
}
