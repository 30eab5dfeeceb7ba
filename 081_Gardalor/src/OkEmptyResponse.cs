using System;

/// <summary>
/// Ответ с кодом ошибки <code>200 OK</code>
/// </summary>
internal class OkEmptyResponse : RtspResponseBase {
    public OkEmptyResponse(int cSeq) : base(cSeq) { }

    /// <summary>
    /// Minimal success reply: status line, CSeq and the blank line that ends the headers.
    /// </summary>
    public override String Serialize() => string.Format("RTSP/1.0 200 OK{0}CSeq: {1}" +
            "{0}{0}", "\r\n", this.CSeq);
}
