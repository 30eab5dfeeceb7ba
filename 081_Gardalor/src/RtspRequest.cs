/*
 * Base for parsed RTSP requests: stores the CSeq that derived requests echo in their responses and
 * reads numeric CSeq and Session headers, throwing RtspBadRequestException when either is absent.
 */
using System.Text.RegularExpressions;
using Gardalor.ClientServer.Rtsp.Exceptions;

// ReSharper disable once CheckNamespace
internal abstract class RtspRequest : RtspCommandsBuilder
{
    #region Public Members

    public readonly int CSeq;

    #endregion Public Members

    #region Construction

    protected RtspRequest(int cSeq)
    {
        CSeq = cSeq;
    }
    #endregion Construction

    #region Publuc Methods

    /// <summary>
    /// Uses the first line containing CSeq; a missing header and digits beyond int range, such as
    /// CSeq: 99999999999, throw the same exception.
    /// </summary>
    public static int ParseCSeq(string str)
    {
        var match = CseqRegex.Match(str);
        if (!match.Success)
            throw new RtspBadRequestException("Can't parse cSeq from command string");
        int cSeq;
        if (!int.TryParse(match.Groups["CSeq"].Value, out cSeq))
            throw new RtspBadRequestException("Can't parse cSeq from command string");
        return cSeq;
    }

    /// <summary>
    /// Takes the leading digits only, so "Session: 12345;timeout=60" gives 12345, while an id
    /// starting with a letter throws.
    /// </summary>
    protected static int ParseSessionId(string str)
    {
        var match = _sessionRegex.Match(str);
        if (!match.Success)
            throw new RtspBadRequestException("Can't parse session from command string");
        int session;
        if (!int.TryParse(match.Groups["Session"].Value, out session))
            throw new RtspBadRequestException("Can't parse session from command string");
        return session;
    }
    #endregion Publuc Methods

    #region Private Members

    private static readonly Regex _sessionRegex = new Regex(".*Session\\s*:\\s*(?<Session>\\d+)\\s*"); 

    #endregion Private Members
}
