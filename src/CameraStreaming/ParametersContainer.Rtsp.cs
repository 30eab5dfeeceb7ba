/*
 * Reads RTSP server responses into fields inherited from RtspParserBase3. ParseSdp takes a session
 * description and extracts the content base, the video payload type and track, and, when audio was
 * requested, the audio payload type, track and a small binary audio-format blob, then sets
 * streamType. ParseTransport and ParseInterleavedTransport read the Session and Transport values
 * (timeout, interleaved channels, client and server ports) into two separate sets of fields. Each
 * method returns false when a required value is missing, and int.Parse throws on a malformed
 * number.
 */
#region

using System;
using MideDor.DevCon.J2000.Basic.RTP.Core;

#endregion

namespace CameraStreaming;

public class RtspResponseParser3 : RtspParserBase3
{
    public RtspResponseParser3()
    {
    }

    public override bool ParseSdp(string response, bool flag)
    {
        var messageSdp = (string) response.Clone();

        // Every CR and LF becomes '%', which turns the body into one line where '%' ends each
        // value; a CRLF pair becomes "%%".
        messageSdp = messageSdp.Replace("\r", "%");
        messageSdp = messageSdp.Replace("\n", "%");
        string parseString;

        var baseUri = StreamHelpers.SdpParser
                                   .SplitHeaderValue(messageSdp, "Content-Base", new[] {':', ' '}, new[] {'%'}).Trim();
        // contentBase changes only when a Content-Base header is present; otherwise it keeps its
        // earlier value.
        if (!string.IsNullOrEmpty(baseUri))
        {
            contentBase = baseUri;
        }

        // The text is cut down to what follows "video", so every later search, the audio one
        // included, runs on this narrowed text, and an audio section is found only if it comes
        // after the video section.
        messageSdp = TextParser.ExtractBetweenChars(messageSdp, "video", new[] {' '}, new char[] { });
        videoStreamId = TextParser.ExtractBetweenChars(messageSdp, "0", new[] {' '}, new char[] {' '});
        // The payload type is the number after "RTP/AVP", for example 96 from "m=video 0 RTP/AVP
        // 96%"; without it the method returns false before any track name or stream type is set.
        parseString = StreamHelpers.SdpParser
                                   .SplitHeaderValue(messageSdp, "RTP/AVP", new[] {' '}, new[] {'%', '?', ' '});
        if (!string.IsNullOrEmpty(parseString))
        {
            videoPayloadType = int.Parse(parseString);
        }
        else
        {
            return false;
        }

        // Rebuilds the name from the text that follows "trac" and 'k' up to '%' or '?', so
        // "a=control:track1%" yields "track1".
        videoTrackName = "track" +
                         TextParser.ExtractBetweenChars(messageSdp, "trac", new[] {'k'},
                                                                  new[] {'%', '?'});

        // Audio is parsed only when the requested type includes audio; otherwise the stream is
        // marked video-only.
        if (requestedStreamType == RtspStreamType.AudioOnly || requestedStreamType == RtspStreamType.VideoAndAudio)
        {
            messageSdp = StreamHelpers.SdpParser
                                      .SplitHeaderValue(messageSdp, "audio", new[] {' '}, new char[] { });
            parseString = StreamHelpers.SdpParser
                                       .SplitHeaderValue(messageSdp, "RTP/AVP", new[] {' '},
                                                         new[] {'%', '?', ' '});
            if (!string.IsNullOrEmpty(parseString))
            {
                audioPayloadType = int.Parse(parseString);

                audioTrackName = "track" +
                                 TextParser.ExtractBetweenChars(messageSdp, "trac",
                                                                          new[] {'k'}, new[] {'%', '?'});

                // Lowercasing happens after the track names are taken, so the rtpmap and mode
                // matches below ignore case while the track names keep their original case.
                messageSdp = messageSdp.ToLower();

                // The format is the text after "rtpmap" up to '/', for example "mpeg4-generic"
                // from "a=rtpmap:97 mpeg4-generic/16000".
                var format = StreamHelpers.SdpParser
                                          .SplitHeaderValue(messageSdp, "rtpmap", new[] {' '}, new[] {'/'});

                // audioConfigBytes is laid out as BinaryWriter's 4-byte little-endian int holding
                // the format name's length, then the name in UTF-8, then, for MPEG and G.726 only,
                // a parameter string with no length of its own.
                var ms = new System.IO.MemoryStream();
                var bw = new System.IO.BinaryWriter(ms);

                var soundFormat = string.Empty;

                // The checks run in this order, and any format that matches none of them is
                // recorded as G711U.
                if (format.Contains("mpeg"))
                {
                    soundFormat = Basic.Deprecated.EncodingFormats.AACLPLATM.ToString();

                    // The mode parameter is the text after "mode" between ';' and '%'.
                    var mode = TextParser.ExtractBetweenChars(messageSdp, "mode", new[] {';'},
                                                                        new[] {'%'});

                    bw.Write(soundFormat.Length);
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(soundFormat));
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(mode));
                }
                else if (format.Contains("726"))
                {
                    soundFormat = Basic.Deprecated.EncodingFormats.G726_ADPCM.ToString();

                    // The bit rate is the text between '-' and '/' after "726", so "g726-32/8000"
                    // yields "32".
                    var bits = TextParser.ExtractBetweenChars(messageSdp, "726", new[] {'-'},
                                                                        new[] {'/'});

                    bw.Write(soundFormat.Length);
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(soundFormat));
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(bits));
                }
                else if (format.Contains("amr"))
                {
                    soundFormat = Basic.Deprecated.EncodingFormats.AMR_NB.ToString();

                    bw.Write(soundFormat.Length);
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(soundFormat));
                }
                else
                {
                    soundFormat = Basic.Deprecated.EncodingFormats.G711U.ToString();

                    bw.Write(soundFormat.Length);
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(soundFormat));
                }

                // The stream is rewound because writing left its position at the end; the whole
                // written content is then copied into audioConfigBytes.
                audioConfigBytes = new byte[ms.Length];
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                ms.Read(audioConfigBytes, 0, (int) ms.Length);
                bw.Close();
                ms.Close();


                // The stream is marked VideoAndAudio even when only audio was requested.
                streamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                // A missing audio payload type does not fail the parse: the stream falls back to
                // video-only and true is still returned.
                streamType = RtspStreamType.VideoOnly;

                StreamHelpers.Logger.AddWarningMessage(
                    "The RTP message does not have information for the audio set." +
                    "Perhaps the device does not support the sound.");
            }
        }
        else
        {
            streamType = RtspStreamType.VideoOnly;
        }

        return true;
    }

    public override bool ParseTransport(string response, bool flag)
    {
        // The server's session timeout after "timeout=" is used when present; otherwise it is
        // taken as 15 seconds.
        var timeoutString = TextParser.ExtractBetweenChars(response, "timeout", new[] {'='}, new char[] { });
        if (string.IsNullOrEmpty(timeoutString))
        {
            timeoutSeconds = 15;
        }
        else
        {
            timeoutSeconds = int.Parse(timeoutString);
        }

        // The session id runs from the colon after "Session" to the first ';' or line end, so the
        // timeout suffix in "Session: 1234;timeout=60" is not part of it.
        sessionId = TextParser.ExtractBetweenChars(response, "Session", new[] {':'}, new[] {';', '\n', '\r'});
        if (string.IsNullOrEmpty(sessionId))
        {
            return false;
        }

        // The RTP channel comes from the start of "interleaved=0-1" (here 0), and the RTCP channel
        // below from its end (here 1); the client_port range is used when there is no interleaved
        // value.
        rtpChannel = TextParser.ExtractBetweenChars(response, "interleaved", new[] {'='}, new[] {'-'});
        if (string.IsNullOrEmpty(rtpChannel))
        {
            rtpChannel =
                TextParser.ExtractBetweenChars(response, "client_port", new[] {'='}, new[] {'-'});

            if (string.IsNullOrEmpty(rtpChannel))
            {
                return false;
            }
        }

        rtcpChannel = StreamHelpers.SdpParser
                                   .SplitHeaderValue(response, "interleaved", new[] {'-'}, new[] {';', '\n', '\r'});
        if (string.IsNullOrEmpty(rtcpChannel))
        {
            rtcpChannel = StreamHelpers.SdpParser
                                       .SplitHeaderValue(response, "client_port", new[] {'-'}, new[] {';', '\n', '\r'});

            if (string.IsNullOrEmpty(rtcpChannel))
            {
                return false;
            }
        }

        // The client and server port numbers are optional: a missing value leaves the field
        // unchanged, and only a non-numeric one makes int.Parse throw.
        var clientPortStartString = StreamHelpers.SdpParser
                                                 .SplitHeaderValue(response, "client_port", new[] {'='}, new[] {'-'});
        if (!string.IsNullOrEmpty(clientPortStartString))
        {
            clientRtpPort = int.Parse(clientPortStartString);
        }

        clientPortStartString = StreamHelpers.SdpParser
                                             .SplitHeaderValue(response, "client_port", new[] {'-'}, new[] {';', '\n', '\r'});
        if (!string.IsNullOrEmpty(clientPortStartString))
        {
            clientRtcpPort = int.Parse(clientPortStartString);
        }

        var serverPortStartString = StreamHelpers.SdpParser
                                                 .SplitHeaderValue(response, "server_port", new[] {'='}, new[] {'-'});
        if (!string.IsNullOrEmpty(serverPortStartString))
        {
            serverRtpPort = int.Parse(serverPortStartString);
        }

        serverPortStartString = StreamHelpers.SdpParser
                                             .SplitHeaderValue(response, "server_port", new[] {'-'}, new[] {';', '\n', '\r'});
        if (!string.IsNullOrEmpty(serverPortStartString))
        {
            serverRtcpPort = int.Parse(serverPortStartString);
        }

        return true;
    }

    /// <summary>
    /// Uses the same channel and port extraction as ParseTransport but stores the results in the
    /// transport-prefixed fields, reading neither the timeout nor the session id.
    /// </summary>
    public override bool ParseInterleavedTransport(string response, bool flag)
    {
        transportRtpChannel = TextParser.ExtractBetweenChars(response, "interleaved", new[] {'='}, new[] {'-'});
        if (string.IsNullOrEmpty(transportRtpChannel))
        {
            transportRtpChannel =
                TextParser.ExtractBetweenChars(response, "client_port", new[] {'='}, new[] {'-'});

            if (string.IsNullOrEmpty(transportRtpChannel))
            {
                return false;
            }
        }

        transportRtcpChannel = StreamHelpers.SdpParser
                                            .SplitHeaderValue(response, "interleaved", new[] {'-'}, new[] {';', '\n', '\r'});
        if (string.IsNullOrEmpty(transportRtcpChannel))
        {
            transportRtcpChannel = StreamHelpers.SdpParser
                                                .SplitHeaderValue(response, "client_port", new[] {'-'}, new[] {';', '\n', '\r'});

            if (string.IsNullOrEmpty(transportRtcpChannel))
            {
                return false;
            }
        }

        var clientPortStartString = StreamHelpers.SdpParser
                                                 .SplitHeaderValue(response, "client_port", new[] {'='}, new[] {'-'});
        if (!string.IsNullOrEmpty(clientPortStartString))
        {
            transportClientRtpPort = int.Parse(clientPortStartString);
        }

        clientPortStartString = StreamHelpers.SdpParser
                                             .SplitHeaderValue(response, "client_port", new[] {'-'}, new[] {';', '\n', '\r'});
        if (!string.IsNullOrEmpty(clientPortStartString))
        {
            transportClientRtcpPort = int.Parse(clientPortStartString);
        }

        var serverPortStartString = StreamHelpers.SdpParser
                                                 .SplitHeaderValue(response, "server_port", new[] {'='}, new[] {'-'});
        if (!string.IsNullOrEmpty(serverPortStartString))
        {
            transportServerRtpPort = int.Parse(serverPortStartString);
        }

        serverPortStartString = StreamHelpers.SdpParser
                                             .SplitHeaderValue(response, "server_port", new[] {'-'}, new[] {';', '\n', '\r'});
        if (!string.IsNullOrEmpty(serverPortStartString))
        {
            transportServerRtcpPort = int.Parse(serverPortStartString);
        }

        return true;
    }
}
