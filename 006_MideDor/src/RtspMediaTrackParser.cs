/*
 * Parses RTSP reply text into StreamSessionBase fields without any video decoder config.
 * ExecuteCommand reads the video payload type and track unless the stream is audio-only. When
 * audio is wanted, it reads the audio payload type and track and builds a codec descriptor in
 * Payload. ExpectResponse and ReadResponse take the session id and channel or port pairs from two
 * Transport replies into separate field sets. Each method returns false when a required value is
 * missing and true otherwise.
 */
using System;
using System.Text;

using System.Net.Sockets;

/// <summary>
/// Parses the session description and transport headers of RTSP responses as described in http://tools.ietf.org/html/rfc2326
/// </summary>
public class RtspMediaTrackParser : StreamSessionBase
{

    public RtspMediaTrackParser() : base() { }

    /// <summary>
    /// Returns false only when video is expected and has no RTP/AVP payload type; a missing audio
    /// part just falls back to VideoOnly.
    /// </summary>
    public override bool ExecuteCommand(string data, bool content){

        data = data.Replace("\r", "%"); data = data.Replace("\n", "%");
        string payload;
        // For AudioOnly the video lookup is skipped, so data stays the whole description with line
        // ends as '%'.
        if (this.PrimaryStreamType != MideDor.DevCon.Trendnet.Basic.RTP.Core.RtspStreamType.AudioOnly)
        {
            data = Analyzer.GetFieldValue(data, "video", new char[] { ' ' }, new char[0]);
            payload = Analyzer.GetFieldValue(data, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            // Failing here returns before any audio or secondary-type field is set.
            if (!string.IsNullOrEmpty(payload)) PayloadTypeVideo = int.Parse(payload);
            else return false;

            Path = "track" + Analyzer.GetFieldValue(data, "trac", new char[] { 'k' }, new char[] { '%', '?' });
        }

        /* АУДИОДЕКОДЕР */
        if (this.PrimaryStreamType == MideDor.DevCon.Trendnet.Basic.RTP.Core.RtspStreamType.AudioOnly || this.PrimaryStreamType == MideDor.DevCon.Trendnet.Basic.RTP.Core.RtspStreamType.VideoAndAudio)
        {
            // The audio lookup runs on the current data: the full description for AudioOnly, but
            // for VideoAndAudio the text left after the "video" lookup, so audio is found only if
            // it appears there.
            data = Analyzer.GetFieldValue(data, "audio", new char[] { ' ' }, new char[0]);

            payload = Analyzer.GetFieldValue(data, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

            if (!string.IsNullOrEmpty(payload))
            {
                this.PayloadTypeAudio = int.Parse(payload);
                this.Query = "track" + Analyzer.GetFieldValue(data, "trac", new char[] { 'k' }, new char[] { '%', '?' });

                // The first matching substring in the order "mpeg", "726", "AMR" selects the
                // codec; anything else is taken as PCMU.
                var rtpmap = Analyzer.GetFieldValue(data, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                // Payload gets a 4-byte name length, the ASCII name, then the raw mode or rate
                // text for MPEG4 and G726 only.
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                System.IO.BinaryWriter bw = new System.IO.BinaryWriter(stream);
                string codec = string.Empty;

                if (rtpmap.Contains("mpeg"))
                {
                    codec = Basic.Deprecated.EncodingFormats.MPEG4_GENERIC.ToString();
                    string mode = Analyzer.GetFieldValue(data, "mode", new char[] { ';' }, new char[] { '%' });
                    bw.Write(codec.Length);
                    bw.Write(Encoding.ASCII.GetBytes(codec));
                    bw.Write(Encoding.ASCII.GetBytes(mode));
                }
                else if (rtpmap.Contains("726"))
                {
                    codec = Basic.Deprecated.EncodingFormats.G726.ToString();
                    string rate = Analyzer.GetFieldValue(data, "726", new char[] { '-' }, new char[] { '/' });
                    bw.Write(codec.Length);
                    bw.Write(Encoding.ASCII.GetBytes(codec));
                    bw.Write(Encoding.ASCII.GetBytes(rate));
                }
                else if (rtpmap.Contains("AMR"))
                {
                    codec = Basic.Deprecated.EncodingFormats.AMR.ToString();
                    bw.Write(codec.Length);
                    bw.Write(Encoding.ASCII.GetBytes(codec));
                }
                else
                {
                    codec = Basic.Deprecated.EncodingFormats.PCMU.ToString();
                    bw.Write(codec.Length);
                    bw.Write(Encoding.ASCII.GetBytes(codec));
                }
                this.Payload = new byte[stream.Length];
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                stream.Read(this.Payload, 0, (int)stream.Length);
                bw.Close();
                stream.Close();
            // Set only after a full audio parse; other paths leave VideoOnly.
            this.SecondaryStreamType = MideDor.DevCon.Trendnet.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
            }
            else
            {
                this.SecondaryStreamType = MideDor.DevCon.Trendnet.Basic.RTP.Core.RtspStreamType.VideoOnly;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        else this.SecondaryStreamType = MideDor.DevCon.Trendnet.Basic.RTP.Core.RtspStreamType.VideoOnly;
        return true;
    }

    /// <summary>
    /// Requires a Session value and a channel or client_port pair; the client_port and server_port
    /// numbers are filled only when present, into ClientRtpPort, Height, FrameRate and VideoPort.
    /// </summary>
    public override bool ExpectResponse(string data, bool content)
    {
        this.Boundary = Analyzer.GetFieldValue(data, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(this.Boundary)) return false;

        this.Host = Analyzer.GetFieldValue(data, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(this.Host))
        {
            this.Host = Analyzer.GetFieldValue(data, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(this.Host)) return false;
        }

        this.UserName = Analyzer.GetFieldValue(data, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(this.UserName))
        {
            this.UserName = Analyzer.GetFieldValue(data, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(this.UserName)) return false;
        }

        string value = Analyzer.GetFieldValue(data, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(value)) ClientRtpPort = int.Parse(value);

        value = Analyzer.GetFieldValue(data, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(value)) Height = int.Parse(value);

        value = Analyzer.GetFieldValue(data, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(value)) FrameRate = int.Parse(value);

        value = Analyzer.GetFieldValue(data, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(value)) VideoPort = int.Parse(value);

        return true;

    }

    /// <summary>
    /// Mirrors ExpectResponse into the second field set, Realm, AuthToken, AudioPort, Channel,
    /// Bitrate and SessionId, and does not need a Session header.
    /// </summary>
    public override bool ReadResponse(string data, bool content)
    {
        this.Realm = Analyzer.GetFieldValue(data, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(this.Realm))
        {
            this.Realm = Analyzer.GetFieldValue(data, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(this.Realm)) return false;
        }

        this.AuthToken = Analyzer.GetFieldValue(data, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(this.AuthToken))
        {
            this.AuthToken = Analyzer.GetFieldValue(data, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(this.AuthToken)) return false;
        }

        string value = Analyzer.GetFieldValue(data, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(value)) AudioPort = int.Parse(value);

        value = Analyzer.GetFieldValue(data, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(value)) Channel = int.Parse(value);

        value = Analyzer.GetFieldValue(data, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(value)) Bitrate = int.Parse(value);

        value = Analyzer.GetFieldValue(data, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(value)) SessionId = int.Parse(value);

        return true;

    }


}
