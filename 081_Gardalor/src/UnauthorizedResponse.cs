/*
 * Builds a 401 Unauthorized reply whose WWW-Authenticate header asks the client for Basic
 * credentials and echoes the request's CSeq.
 */
using System;

/// <summary>
/// Ответ с кодом ошибки <code>401 Unauthorized</code>
/// </summary>
internal class UnauthorizedResponse : RtspResponseBase {
    public UnauthorizedResponse(int cSeq) : base(cSeq) { }

    public override String Serialize() =>
               string.Format("RTSP/1.0 401 Unauthorized{0}" +
                   "CSeq: {1}{0}" +
                   "WWW-Authenticate: Basic realm=\"Brirarel\"" +
                   "{0}{0}",
       "\r\n", this.CSeq);
}
