/*
 * Builds a 200 OK reply whose text/parameters body holds one "name: value" line per key of the
 * given collection, with Content-Length set to the body's character count.
 */
using System;
using System.Collections.Specialized;

internal class ParameterResponse : RtspResponseBase {
    private readonly NameValueCollection _parameters;

    public ParameterResponse(int cSeq, NameValueCollection parameters) : base(cSeq) {
        this._parameters = parameters;
    }

    public override String Serialize() {
        string body = String.Empty;

        // An empty collection yields an empty body and Content-Length 0.
        foreach (string key in this._parameters.AllKeys) {
            body += string.Format("{0}: {1}{2}", key, this._parameters[key], System.Environment.NewLine);
        }

        return string.Format("RTSP/1.0 200 OK{0}CSeq: {1}{0}Content-Type: text/parameters{0}Content-Length: {2}{0}{0}{3}",
            "\r\n", this.CSeq, (body.Length), body);
    }
}
