/*
 * Parses a PLAY request into URL, CSeq and session id, and for archive playback rewrites the URL's
 * query so playback settings travel in it. Range and Scale headers become starttime, isforward and
 * speed values only where the query lacks them. CreateResponse then hands the possibly rewritten
 * URL to PlayResponse.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Gardalor.Archiving;

// ReSharper disable once CheckNamespace
internal class PlayRequest : RtspRequest
{
    #region Public Members

    public readonly string Url;
    public readonly int SessionId;

    #endregion Public Members

    #region Construction

    public PlayRequest(string url, int cSeq, int sessionId) : base(cSeq)
    {
        Url = url;
        SessionId = sessionId;
    }

    #endregion Construction

    #region Public Methods

    public PlayResponse CreateResponse(System.Collections.Generic.IEnumerable<PlayResponse.RtpInfoEntry> rtpinfo, DateTime? startRange)
    {
        return new PlayResponse(Url, CSeq, SessionId, rtpinfo, startRange);
    }

    /// <summary>
    /// A missing URL, CSeq or Session header throws RtspBadRequestException. Appending with "&amp;"
    /// relies on the URL already having a query, which holds once mode=archive was found in it.
    /// </summary>
    public static PlayRequest Parse(string str, IVideoFragmentProvider archive)
    {
        var baseRequest = ExtractUrl(PlayRegex, str);
        var cSeq = ParseCSeq(str);
        var session = ParseSessionId(str);
        var query = QueryStringParser.Parse(baseRequest);
        string mode;
        if (query.TryGetValue("mode", out mode) && mode == "archive")
        {
            // True when the query has no starttime of its own.
            var hasStartTime = !query.ContainsKey("starttime");
            DateTime startTime;
            var startTimeFound = TryGetStartTime(str, out startTime);
            if (hasStartTime && startTimeFound)
                baseRequest += string.Format("&starttime={0:dd.MM.yyyy HH:mm:ss}", startTime);
            // Without a usable Range, asks the archive for the channel's fragments over the whole
            // DateTime range and uses the begin time of the last one returned; with none, no
            // starttime is added.
            if (hasStartTime && !startTimeFound)
            {
                var ci = RtspRequestParams.Parse(baseRequest, null).ChannelId;
                var fr = archive.GetVideoFragments(ci, DateTime.MinValue, DateTime.MaxValue).LastOrDefault();
                if (fr != null)
                    baseRequest += string.Format("&starttime={0:dd.MM.yyyy HH:mm:ss}", fr.begLink.timestmp);
            }
            double scale;
            // Scale: -2.5 with no speed or isforward in the query appends
            // "&isforward=false&speed=2.5"; Scale: 4 appends only "&speed=4". An existing
            // isforward stays even for a negative scale.
            if (!query.ContainsKey("speed") && TryGetScale(str, out scale))
            {
                var needToAddIsForward = !query.ContainsKey("isforward");
                var speedIsBackward = scale < 0;
                if (needToAddIsForward && speedIsBackward)
                    baseRequest += "&isforward=false";
                scale = Math.Abs(scale);
                baseRequest += string.Format("&speed={0}", scale.ToString(CultureInfo.InvariantCulture));
            }
        }

        return new PlayRequest(baseRequest, cSeq, session);
    }
    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Uppercases the capture so a lowercase t or z still fits the formats; values are read as UTC,
    /// including those without Z.
    /// </summary>
    private static bool TryGetStartTime(string str, out DateTime value)
    {
        value = default(DateTime);
        var match = startTimeRegex.Match(str);
        if (!match.Success)
            return false;
        var formats = new[] {"yyyyMMddTHHmm", "yyyyMMddTHHmmss", "yyyyMMddTHHmmssZ", "yyyyMMddTHHmmss.fff", "yyyyMMddTHHmmss.fffZ"};
        var dateString = match.Groups["Range"].Value.ToUpperInvariant();
        return DateTime.TryParseExact(dateString, formats, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out value);
    }

    private static bool TryGetScale(string str, out double scale)
    {
        scale = 0;
        var match = ScaleParameterRegex.Match(str);
        if (!match.Success)
            return false;
        return double.TryParse(match.Groups["scale"].Value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out scale);
    }
    #endregion Private Methods

    #region Private Members

    /// <summary>
    /// Captures only the start of a clock range, skipping an optional leading dash; npt ranges do
    /// not match.
    /// </summary>
    private static readonly Regex startTimeRegex = new Regex(@".*Range\s*:\s*clock=-?(?<Range>\d+T\d+(\.\d{3})?Z?)-?", RegexOptions.IgnoreCase | RegexOptions.Multiline);
    private static readonly Regex ScaleParameterRegex = new Regex(@".*Scale\s*:\s*(?<scale>-?\d+(\.\d+)?)", RegexOptions.IgnoreCase | RegexOptions.Multiline);

    #endregion Private Members
}
