using System;

/// <summary>
/// Ответ с кодом <code>200 OK</code>
/// </summary>
internal class TunnelResponse : RtspResponse {

    /// <summary>
    /// Answers with an HTTP status line and no CSeq, which opens the tunnelled channel.
    /// </summary>
    public override string Serialize() =>
       string.Format("HTTP/1.0 200 OK{0}Content-Type: {1}" +
             "{0}{0}", System.Environment.NewLine, "application/x-rtsp-tunnelled");
}
