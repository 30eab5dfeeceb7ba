using System;

/// <summary>
/// Ответ с кодом ошибки <code>200 OK</code>
/// </summary>
/// <remarks>https://tools.ietf.org/html/rfc2326#section-11.1</remarks>
internal class OkResponse : RtspResponseBase {
    public OkResponse(int cSeq) : base(cSeq) { }

    /// <summary>
    /// Ends with three line breaks after CSeq, one more than OkEmptyResponse; the headers end at
    /// the first blank line.
    /// </summary>
    public override String Serialize() =>
               string.Format("RTSP/1.0 200 OK{0}CSeq: {1}" +
                   "{0}{0}{0}",
       "\r\n", CSeq);
}
