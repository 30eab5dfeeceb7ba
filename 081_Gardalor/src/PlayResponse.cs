/*
 * Renders the reply to PLAY: status, CSeq, session, an optional Range line and one RTP-Info line
 * with a comma-separated item per track.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace
internal class PlayResponse : RtspResponseBase
{
    internal class RtpInfoEntry
    {
        public readonly TrackDescription Track;
        public readonly uint RtpTime;
        public readonly ushort Sequence;

        public RtpInfoEntry(TrackDescription track, uint rtptime, ushort seq)
        {
            Track = track;
            RtpTime = rtptime;
            Sequence = seq;
        }
    }

    #region Private Members

    private readonly string _baseUrl;
    private readonly int _session;
    private readonly IEnumerable<RtpInfoEntry> _rtpInfoItems;
    private readonly DateTime? _startRange; 

    #endregion Private Members

    #region Construction

    public PlayResponse(string baseUrl, int cSeq, int cSession, IEnumerable<RtpInfoEntry> rtpinfo, DateTime? startRange) : base(cSeq)
    {
        _session = cSession;
        _rtpInfoItems = rtpinfo;
        _baseUrl = baseUrl;
        _startRange = startRange;
    }

    #endregion Construction

    #region Public Methods

    /// <summary>
    /// The entries are enumerated at each call, not at construction, and a null sequence makes
    /// Select throw. The Range line carries its own CRLF and is formatted as given, not converted
    /// to UTC. With no entries the line reads "RTP-Info: " alone.
    /// </summary>
    public override string Serialize()
    {
        var rtpinfoStrings = _rtpInfoItems.Select(v => GetRtpString(v));
        var rtpinfoLine = String.Join(",", rtpinfoStrings);
        var rtpinfo = String.Format("RTP-Info: {0}", rtpinfoLine);
        var strRange = _startRange == null ? String.Empty : String.Format("Range: clock={0:yyyyMMddTHHmmss}Z-{1}",_startRange.Value, "\r\n");
        var result = String.Format(
            "RTSP/1.0 200 OK{0}" +
                "CSeq: {1}{0}" +
                "Session: {2}{0}" +
                "{3}{4}{0}{0}",
            "\r\n", CSeq, _session, strRange, rtpinfo);
        return result;
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// For base URL B, track "track1", sequence 10 and RTP time 900 this gives
    /// "url=B/track1;seq=10;rtptime=900".
    /// </summary>
    private string GetRtpString(RtpInfoEntry info)
    {
        return String.Format("url={0}/{1};seq={2};rtptime={3}",
            _baseUrl, info.Track.TrackName, info.Sequence, info.RtpTime);
    }

    #endregion Private Methods
}
