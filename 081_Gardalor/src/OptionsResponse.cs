/*
 * Builds the 200 OK reply to an RTSP OPTIONS request, listing the supported methods in the Public
 * header; the constructor flag decides whether PAUSE is advertised.
 */
using System;

/// <summary>
/// RTSP - Ответ на запрос <code>OPTIONS</code> с кодом <code>200 OK</code>
/// </summary>
/// <remarks>https://tools.ietf.org/html/rfc2326#section-10.1</remarks>
internal class OptionsResponse : RtspResponseBase {
    private readonly bool _supportsPause;
    public OptionsResponse(int cSeq, bool supportsPause) : base(cSeq) {
        this._supportsPause = supportsPause;
    }

    public override String Serialize() {
        string methods = "OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN, GET_PARAMETER";

        // PAUSE goes at the end of the list, and only when the flag is set.
        if (this._supportsPause) {
            methods += ", PAUSE";
        }

        return string.Format("RTSP/1.0 200 OK{0}CSeq: {1}{0}Public: {2}{0}{0}",
            "\r\n", this.CSeq, methods);
    }
}
