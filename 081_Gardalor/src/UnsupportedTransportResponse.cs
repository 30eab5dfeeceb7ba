using System;

/// <summary>
/// Ответ с кодом ошибки <code>461 Unsupported Transport</code>
/// </summary>
/// <remarks>https://tools.ietf.org/html/rfc2326#section-11.3.9</remarks>
internal class UnsupportedTransportResponse : RtspResponseBase {
    public UnsupportedTransportResponse(int cSeq) : base(cSeq) { }

    /// <summary>
    /// The pair of line breaks after CSeq closes the header block; CSeq lets the client match this
    /// reply to its request.
    /// </summary>
    public override string Serialize() =>
        string.Format("RTSP/1.0 461 Unsupported Transport{0}CSeq: {1}" +
            "{0}{0}",
            "\r\n",
            this.CSeq);
}
