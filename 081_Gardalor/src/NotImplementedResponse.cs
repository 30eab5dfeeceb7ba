using System;

/// <summary>
/// Ответ с кодом ошибки <code>501 Not Implemented</code>
/// </summary>
/// <remarks>https://tools.ietf.org/html/rfc2326#section-11.3.10</remarks>
internal class NotImplementedResponse : RtspResponseBase {
    public NotImplementedResponse(int cSeq) : base(cSeq) { }

    /// <summary>
    /// Status line, then CSeq echoing the request, then an empty line that ends the headers, since
    /// this reply carries no body.
    /// </summary>
    public override String Serialize() => String.Format("RTSP/1.0 501 Not Implemented{0}", "\r\n") +
                string.Format("CSeq: {0}{1}{2}", this.CSeq,
                    "\r\n",
                    "\r\n"
                );
}
