// ReSharper disable once CheckNamespace
internal class InterleavedSetupResponse : RtspResponseBase
{
    #region Private Members

    private readonly byte _minChannel;
    private readonly byte _maxChannel;
    private readonly int _session;

    #endregion Private Members

    #region Construction

    public InterleavedSetupResponse(int cSeq, int cSession, byte minChannel, byte maxChannel)
        : base(cSeq)
    {
        _session = cSession;
        _minChannel = minChannel;
        _maxChannel = maxChannel;
    }

    #endregion Construction

    #region Public Methods

    /// <summary>
    /// With CSeq 3, channels 0 and 1 and session 4711 this yields "RTSP/1.0 200 OK", "CSeq: 3",
    /// "Transport: RTP/AVP/TCP;unicast;interleaved=0-1" and "Session: 4711", each ending in CRLF,
    /// plus one more CRLF that closes the header block.
    /// </summary>
    public override string Serialize()
    {
        var result = string.Format(
            "RTSP/1.0 200 OK{0}" +
            "CSeq: {1}{0}" +
            "Transport: RTP/AVP/TCP;unicast;interleaved={2}-{3}{0}" +
            "Session: {4}{0}{0}",
            "\r\n", CSeq, _minChannel, _maxChannel, _session);
        return result;
    }

    #endregion Public Methods
}
