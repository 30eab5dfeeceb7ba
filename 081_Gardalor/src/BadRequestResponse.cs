using System;

/// <summary>
/// Ответ с кодом ошибки <code>400 Bad Request</code>
/// </summary>
internal class BadRequestResponse : RtspResponseBase {
    public BadRequestResponse(int cSeq) : base(cSeq) { }

    /// <summary>
    /// Only the status and CSeq are sent; the trailing blank line marks the end of a reply without
    /// a body.
    /// </summary>
    public override String Serialize() =>
         String.Format("RTSP/1.0 400 Bad Request{0}" +
                   "CSeq: {1}" +
                   "{0}{0}",
       "\r\n", this.CSeq);
}
