/*
 * Reads RTSP server replies and stores what it finds in the state it inherits. ParseSdp takes the
 * video and, when asked for, audio details from an SDP description, including a small binary audio
 * codec record. ParseSetupResponse and ParseTransport take session, timeout, channel and port
 * values from a SETUP reply or a Transport header. Every value is found with the GetFieldValue
 * string extension, using start and end characters chosen per field. Each method returns false as
 * soon as a required value is missing, and values set before that point stay set.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using MideDor.DevCon.CNB.Basic.RTP.Core;
using MideDor.DevCon.CNB.Basic;
using MideDor.DevCon.CNB.Basic.Deprecated;

namespace MideDor.DevCon.CNB.Basic.RTP {
public class RtspResponseParser4 : RtspSessionState {
    public override bool ParseSdp(string sdpMessage, bool send) {
        // Both CR and LF become '%', so '%' can serve as the end-of-line character in the lookups
        // below; a CRLF pair becomes "%%".
        sdpMessage = sdpMessage.Replace("\r", "%");
        sdpMessage = sdpMessage.Replace("\n", "%");
        string substringM;
        // ContentBase is overwritten only when a non-empty value is found, so a value already held
        // survives an SDP without Content-Base.
        string contentBase = sdpMessage.GetFieldValue("Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
        if (!String.IsNullOrEmpty(contentBase)) {
            ContentBase = contentBase;
        }

        Regex regex = new Regex(@"m\s?=\s?video");
        Match matchRegex = regex.Match(sdpMessage);
        // sdpMessage is replaced by what GetFieldValue returns for the matched video media text,
        // so every later lookup in this method, the audio block included, runs on that result and
        // not on the full message.
        sdpMessage = sdpMessage.GetFieldValue(matchRegex.Value, new char[] { ' ' }, new char[0]);
        VideoPayloadType = sdpMessage.GetFieldValue("0", new char[] { ' ' }, new char[] { ' ' });

        // The text after "RTP/AVP" is required: if it is empty the method returns false, and
        // int.Parse throws on text that is not a number.
        substringM = sdpMessage.GetFieldValue("RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

        if (!string.IsNullOrEmpty(substringM)) {
            VideoPayloadNumber = int.Parse(substringM);
        } else {
            return false;
        }

        if (UseTrackNames) {
            VideoTrackUrl = "track" + sdpMessage.GetFieldValue("trac", new char[] { 'k' }, new char[] { '%', '?' });
        }

        VideoControlUrl = sdpMessage.GetFieldValue("control", new char[] { ':' }, new char[] { '%' });
        // A control value is kept only if it contains "rtsp"; otherwise the URL is cleared to an
        // empty string.
        VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";

        // Если запрошен аудиопоток.
        if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio) {
            // Ищем блок с аудиоинформацией.
            regex = new Regex(@"m\s?=\s?audio");
            matchRegex = regex.Match(sdpMessage);
            // This audio lookup searches the already narrowed sdpMessage from the video step.
            sdpMessage = sdpMessage.GetFieldValue(matchRegex.Value, new char[] { ' ' }, new char[0]);

            substringM = sdpMessage.GetFieldValue("RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(substringM)) {
                AudioPayloadType = int.Parse(substringM);
                if (UseTrackNames) {
                    AudioTrackUrl = "track" + sdpMessage.GetFieldValue("trac", new char[] { 'k' }, new char[] { '%', '?' });
                }
                
                AudioControlUrl = sdpMessage.GetFieldValue("control", new char[] { ':' }, new char[] { '%' });
                AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";

                // The audio text is lower-cased so that the rtpmap, mode and codec checks below
                // match whatever case the server uses.
                sdpMessage = sdpMessage.ToLower();
                string coding = sdpMessage.GetFieldValue("rtpmap", new char[] { ' ' }, new char[] { '/' });
                
                // AudioCodecConfig is laid out as a 4-byte little-endian length written by
                // BinaryWriter.Write(int), then the UTF-8 codec name, then for AAC the mode text
                // or for G726 the bitrate text with no length prefix. For example, G711A gives the
                // length 5 followed by 5 name bytes, 9 bytes in all.
                MemoryStream memStr = new MemoryStream();
                BinaryWriter bw = new BinaryWriter(memStr);
                string em = string.Empty;
                if (coding.Contains("mpeg")) {
                    em = global::Basic.Deprecated.EncodingFormats.AAC.ToString();
                    string mode = sdpMessage.GetFieldValue("mode", new char[] { ';' }, new char[] { '%' });
                    bw.Write(em.Length);
                    bw.Write(Encoding.UTF8.GetBytes(em));
                    bw.Write(Encoding.UTF8.GetBytes(mode));

                } else if (coding.Contains("726")) {

                    em = global::Basic.Deprecated.EncodingFormats.G726.ToString();
                    string bitrate = sdpMessage.GetFieldValue("726", new char[] { '-' }, new char[] { '/' });
                    bw.Write(em.Length);
                    bw.Write(Encoding.UTF8.GetBytes(em));
                    bw.Write(Encoding.UTF8.GetBytes(bitrate));

                } else if (coding.Contains("amr")) {
                    em = global::Basic.Deprecated.EncodingFormats.GSMAMR.ToString();
                    bw.Write(em.Length);
                    bw.Write(Encoding.UTF8.GetBytes(em));

                } else {
                    em = global::Basic.Deprecated.EncodingFormats.G711A.ToString();
                    bw.Write(em.Length);
                    bw.Write(Encoding.UTF8.GetBytes(em));
                }

                AudioCodecConfig = new byte[(int)memStr.Length];
                // The stream is rewound and read in full into a new array of its length before the
                // writer and the stream are closed.
                memStr.Seek(0, SeekOrigin.Begin);
                memStr.Read(AudioCodecConfig, 0, (int)memStr.Length);
                bw.Close();
                memStr.Close();

                NegotiatedStreamType = RtspStreamType.VideoAndAudio;
            } else {
                NegotiatedStreamType = RtspStreamType.VideoOnly;
                // If the audio block has no RTP/AVP value, the session falls back to video only
                // and an error is logged, and the method still returns true.
                ErrorLogger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        } else {
            NegotiatedStreamType = RtspStreamType.VideoOnly;
        }

        return true;
    }

    public override bool ParseSetupResponse(string message, bool send) {
        string timeValue = message.GetFieldValue("timeout", new char[] { '=' }, new char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(timeValue)) {
            // When the reply has no timeout value, 15 is used.
            SessionTimeout = 15;
        } else {
            SessionTimeout = int.Parse(timeValue);
        }

        // A SETUP reply without a Session value is rejected.
        SessionId = message.GetFieldValue("Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionId)) {
            return false;
        }

        // The RTP channel is the interleaved value before '-', or the client_port value before '-'
        // if there is no interleaved value; if both are missing the method returns false.
        RtpChannel = message.GetFieldValue("interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(RtpChannel)) {
            RtpChannel = message.GetFieldValue("client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(RtpChannel)) {
                return false;
            }
        }

        // The RTCP channel is the value after '-' in the same two fields, tried in the same order.
        RtcpChannel = message.GetFieldValue("interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(RtcpChannel)) {
            RtcpChannel = message.GetFieldValue("client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(RtcpChannel)) {
                return false;
            }
        }

        // The client and server port numbers are optional: each is parsed only when present, and
        // int.Parse throws if the text is not a number.
        string intervalValue = message.GetFieldValue("client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(intervalValue)) {
            ClientRtpPort = int.Parse(intervalValue);
        }

        intervalValue = message.GetFieldValue("client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(intervalValue)) {
            ClientRtcpPort = int.Parse(intervalValue);
        }
        intervalValue = message.GetFieldValue("server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(intervalValue)) {
            ServerRtpPort = int.Parse(intervalValue);
        }
        intervalValue = message.GetFieldValue("server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(intervalValue)) {
            ServerRtcpPort = int.Parse(intervalValue);
        }

        return true;
    }

    /// <summary>
    /// Uses the same lookups as ParseSetupResponse, but stores the results in the Transport and
    /// Setup fields and reads no session or timeout.
    /// </summary>
    public override bool ParseTransport(string message, bool send) {
        TransportRtpChannel = message.GetFieldValue("interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(TransportRtpChannel)) {
            TransportRtpChannel = message.GetFieldValue("client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(TransportRtpChannel)) {
                return false;
            }
        }

        TransportRtcpChannel = message.GetFieldValue("interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(TransportRtcpChannel)) {
            TransportRtcpChannel = message.GetFieldValue("client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(TransportRtcpChannel)) {
                return false;
            }
        }

        string intervalValue = message.GetFieldValue("client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(intervalValue)) {
            SetupClientRtpPort = int.Parse(intervalValue);
        }
        intervalValue = message.GetFieldValue("client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(intervalValue)) {
            SetupClientRtcpPort = int.Parse(intervalValue);
        }
        intervalValue = message.GetFieldValue("server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(intervalValue)) {
            SetupServerRtpPort = int.Parse(intervalValue);
        }
        intervalValue = message.GetFieldValue("server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(intervalValue)) {
            SetupServerRtcpPort = int.Parse(intervalValue);
        }
        return true;
    }

}
}
