/*
 * Builds a 200 OK reply to DESCRIBE that carries an SDP session description. Session-level lines
 * come first, then each media track's own description in the order MediaTracks enumerates them,
 * and the body length goes into Content-Length. The constructor only stores its inputs. All text,
 * including the range value fetched from the token provider, is produced in Serialize, so each
 * call asks the provider again.
 */
using System;
using System.Linq;
using System.Text;

/// <summary>
/// Ответ с кодом ошибки <code>200 OK</code>
/// </summary>
internal class SdpResponse : RtspResponseBase {
    private readonly string _contentBase;
    private readonly IAccessTokenProvider _accessTokenProvider;
    private readonly EventFrame _eventFrame;
    private readonly long _sessionId;
    private readonly bool _useIPv4;

    public SdpResponse(string contentBase, int cSeq, EventFrame eventFrame, IAccessTokenProvider accessTokenProvider, long sessionId, bool useIPv4 = true) : base(cSeq) {
        this._contentBase = contentBase;
        this._eventFrame = eventFrame;
        this._accessTokenProvider = accessTokenProvider;
        this._sessionId = sessionId;
        this._useIPv4 = useIPv4;
    }

    public override String Serialize() {
        long sessionId = _sessionId;
        long sessionVersion = _sessionId;
        // The same address string feeds both the o= and c= lines.
        string address = (_useIPv4 ? "IP4 0.0.0.0" : "IP6 ::");
        string range = _accessTokenProvider.GetAccessToken();
        StringBuilder sdp = new StringBuilder(String.Format("v=0{0}", Environment.NewLine) +
          String.Format("o=- {0} {1} IN {2}{3}", sessionId, sessionVersion, address, Environment.NewLine) +
          String.Format("s=Brirarel{0}", Environment.NewLine) +
          String.Format("c=IN {0}{1}", address, Environment.NewLine) +
          String.Format("t=0 0{0}", Environment.NewLine) +
          String.Format("a=range:{0}{1}", range, Environment.NewLine));

        foreach (var track in this._eventFrame.MediaTracks) {
            var mediaDescription = track.GetSdpMediaDescription();
            sdp.Append(mediaDescription);
        }

        var body = sdp.ToString();
        return string.Format("RTSP/1.0 200 OK{0}CSeq: {1}{0}Content-Base: {2}{0}Content-Type: {3}{0}Content-Length: {4}{0}{0}{5}",
            Environment.NewLine, this.CSeq, _contentBase, "application/sdp", (body.Length), body);
    }
}
