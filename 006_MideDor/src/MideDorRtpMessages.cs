/*
 * Turns RTSP text replies into session settings held in fields of the RtspSessionBase2 base class.
 * ParseSdp reads the content base and the video payload type and track. The H.264 parser also
 * reads SPS and PPS units, and when audio was requested ParseSdp reads an audio track plus a small
 * byte record naming the codec. ParseSetupResponse and ParseTransport read the session, timeout
 * and channel or port pairs from SETUP replies into the video and audio fields. ParseSdp reads
 * RequestedStreamType, so that must be set before the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MideDor.DevCon.Compro.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

/// <summary>
/// Its ParseSdp can take the video payload type from the rtpmap line, and it builds SPS and PPS
/// units with the H.264 frame start bytes in front.
/// </summary>
public class H264SdpParser : RtspSessionBase2
{
    /// <summary>
    /// Each holds the start bytes followed by the decoded Base64 text from sprop-parameter-sets; a
    /// successful ParseSdp sets both.
    /// </summary>
    public Byte[] SpsNalUnits;
    public Byte[] PpsNalUnits;

    public H264SdpParser() : base()
    {
    }

    public override bool ParseSdp(string msgStr, bool inSdp)
    {
        string prepMsg = (string)msgStr.Clone();
        // Line breaks become '%' so that '%' can be passed as the end character that stops a value
        // at the end of its line.
        prepMsg = prepMsg.Replace('\r', '%');
        prepMsg = prepMsg.Replace('\n', '%');

        string tempStr;

        string contentBase = TextParser.GetFieldValue(prepMsg, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' });
        if (!String.IsNullOrEmpty(contentBase))
        {
            this.ContentBase = contentBase;
        }

        //video
        prepMsg = TextParser.GetFieldValue(prepMsg, "video", new char[] { ' ' }, new char[] { });
        this.VideoPayloadText = TextParser.GetFieldValue(prepMsg, "0", new char[] { ' ' }, new char[] { ' ' });

        // inSdp picks the source of the payload type. False reads the number after RTP/AVP and
        // returns false if it is missing. True reads the rtpmap number between ':' and a space or
        // 'H', where a missing or non-numeric value makes int.Parse throw.
        if (!inSdp)
        {
            tempStr = TextParser.GetFieldValue(prepMsg, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!String.IsNullOrEmpty(tempStr))
            {
                this.VideoPayloadType = int.Parse(tempStr);
            }
            else
            {
                return false;
            }
        }
        else
        {
            this.VideoPayloadType = int.Parse(TextParser.GetFieldValue(prepMsg, "rtpmap", new char[] { ':' }, new char[] { ' ', 'H' }));
        }

        // The key "trac" with start character 'k' leaves the word out of the value, so "track" is
        // added back in front.
        this.VideoTrackUrl = "track" + TextParser.GetFieldValue(prepMsg, "trac", new char[] { 'k' }, new char[] { '%', '?' });

        //sps pps
        string SPSxxPPS = TextParser.GetFieldValue(prepMsg, "sprop-parameter-sets", new char[] { '=' }, new char[] { '%', '?', ' ', ';' });
        // The text splits at its first comma: "Z0IA,aM4=" gives SPS64 "Z0IA" and PPS64 "aM4="
        // (comma at 4, length 9 - 4 - 1 = 4). Without a comma IndexOf gives -1 and Substring
        // throws.
        string SPS64 = SPSxxPPS.Substring(0, SPSxxPPS.IndexOf(","));
        string PPS64 = SPSxxPPS.Substring(SPSxxPPS.IndexOf(",") + 1, SPSxxPPS.Length - SPSxxPPS.IndexOf(",") - 1);

        byte[] byteFormat = FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.H264);

        this.SpsNalUnits = ((IEnumerable<byte>)ByteArrayJoiner.Concat2(byteFormat, Convert.FromBase64String(SPS64))).ToArray<byte>();
        this.PpsNalUnits = ((IEnumerable<byte>)ByteArrayJoiner.Concat2(byteFormat, Convert.FromBase64String(PPS64))).ToArray<byte>();

        #region audio

        // Audio is read only when it was requested; otherwise the stream is marked video only
        // without looking for an audio section.
        if (this.RequestedStreamType == RtspStreamType.AudioOnly || this.RequestedStreamType == RtspStreamType.VideoAndAudio)
        {
            prepMsg = TextParser.GetFieldValue(prepMsg, "audio", new char[] { ' ' }, new char[] { });
            tempStr = TextParser.GetFieldValue(prepMsg, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

            if (!String.IsNullOrEmpty(tempStr))
            {
                this.AudioPayloadType = int.Parse(tempStr);
                this.AudioTrackUrl = "track" + TextParser.GetFieldValue(prepMsg, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                // Lowercased after the track URL is read, so codec matching ignores case while the
                // URL keeps its own case.
                prepMsg = prepMsg.ToLower();
                string aud = TextParser.GetFieldValue(prepMsg, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                //String-запись объекта AudioObject
                var objString = new System.IO.MemoryStream();
                var Stream1 = new System.IO.BinaryWriter(objString);
                // The record is a 4-byte codec name length, the name as UTF-8, then any parameter
                // bytes with no length of their own, so a reader takes whatever follows the name
                // as the parameter. G726 with rate "32" gives 4 + 4 + 2 = 10 bytes. The tests run
                // in order, so an rtpmap holding both "mpeg" and "726" counts as MPEG4_AAC, and
                // anything unmatched counts as G711U.
                string keyCodec = string.Empty;

                //Формирование сериализованных данных
                if (aud.Contains("mpeg"))
                {
                    keyCodec = Basic.Deprecated.EncodingFormats.MPEG4_AAC.ToString();
                    string mode = TextParser.GetFieldValue(prepMsg, "mode", new char[] { ';' }, new char[] { '%' });
                    // BinaryWriter writes the int as four bytes; the character count equals the
                    // byte count here because these codec names are ASCII.
                    Stream1.Write(keyCodec.Length);
                    Stream1.Write(System.Text.Encoding.UTF8.GetBytes(keyCodec));
                    Stream1.Write(System.Text.Encoding.UTF8.GetBytes(mode));
                }
                else if (aud.Contains("726"))
                {
                    keyCodec = Basic.Deprecated.EncodingFormats.G726.ToString();
                    // The rate is the text after "726" and '-' up to '/', such as 32 in
                    // g726-32/8000.
                    string rate = TextParser.GetFieldValue(prepMsg, "726", new char[] { '-' }, new char[] { '/' });
                    Stream1.Write(keyCodec.Length);
                    Stream1.Write(System.Text.Encoding.UTF8.GetBytes(keyCodec));
                    Stream1.Write(System.Text.Encoding.UTF8.GetBytes(rate));
                }
                else if (aud.Contains("amr"))
                {
                    keyCodec = Basic.Deprecated.EncodingFormats.AMR.ToString();
                    Stream1.Write(keyCodec.Length);
                    Stream1.Write(System.Text.Encoding.UTF8.GetBytes(keyCodec));
                }
                else
                {
                    keyCodec = Basic.Deprecated.EncodingFormats.G711U.ToString();
                    Stream1.Write(keyCodec.Length);
                    Stream1.Write(System.Text.Encoding.UTF8.GetBytes(keyCodec));
                }

                // Seeking back is needed because writing left the stream position at the end; the
                // whole record is then copied into AudioConfigBytes.
                this.AudioConfigBytes = new byte[objString.Length];
                objString.Seek(0, System.IO.SeekOrigin.Begin);
                objString.Read(this.AudioConfigBytes, 0, (int)objString.Length);

                Stream1.Close();
                objString.Close();

                // Set to VideoAndAudio whenever audio details are found, also when AudioOnly was
                // requested.
                this.ActualStreamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                this.ActualStreamType = RtspStreamType.VideoOnly;
                // With no RTP/AVP number in the audio text the stream falls back to video only and
                // an error is logged, yet ParseSdp still returns true.
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        else
        {
            this.ActualStreamType = RtspStreamType.VideoOnly;
        }

        #endregion audio

        return true;
    }

    public override bool ParseSetupResponse(string msg, bool inInterleavedMode)
    {
        // A missing timeout gives 15; a non-numeric one makes int.Parse throw.
        string temp = TextParser.GetFieldValue(msg, "timeout", new char[] { '=' }, new char[] { });
        if (String.IsNullOrEmpty(temp))
        {
            this.SessionTimeout = 15;
        }
        else
        {
            this.SessionTimeout = int.Parse(temp);
        }
        // Without a Session value the reply is rejected before any channel is read.
        this.SessionId = TextParser.GetFieldValue(msg, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(this.SessionId))
        {
            return false;
        }
        // "interleaved=0-1" gives RtpChannel "0" and RtcpChannel "1". Without interleaved, the
        // client_port pair is used, and if either half is still missing the method returns false.
        // The values stay strings.
        this.RtpChannel = TextParser.GetFieldValue(msg, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (this.RtpChannel == String.Empty)
        {
            this.RtpChannel = TextParser.GetFieldValue(msg, "client_port", new char[] { '=' }, new char[] { '-' });
            if (this.RtpChannel == String.Empty)
            {
                return false;
            }
        }
        this.RtcpChannel = TextParser.GetFieldValue(msg, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (this.RtcpChannel == String.Empty)
        {
            this.RtcpChannel = TextParser.GetFieldValue(msg, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (this.RtcpChannel == String.Empty)
            {
                return false;
            }
        }

        return true;
    }

    public override bool ParseTransport(string msg, bool inInterleavedMode)
    {
        // The audio channel pair is filled by the same interleaved-then-client_port rule that
        // ParseSetupResponse uses for video, returning false when a half is found in neither.
        this.AudioRtpChannel = TextParser.GetFieldValue(msg, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (String.IsNullOrEmpty(this.AudioRtpChannel))
        {
            this.AudioRtpChannel = TextParser.GetFieldValue(msg, "client_port", new char[] { '=' }, new char[] { '-' });
            if (String.IsNullOrEmpty(this.AudioRtpChannel))
            {
                return false;
            }
        }
        this.AudioRtcpChannel = TextParser.GetFieldValue(msg, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(this.AudioRtcpChannel))
        {
            this.AudioRtcpChannel = TextParser.GetFieldValue(msg, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(this.AudioRtcpChannel))
            {
                return false;
            }
        }

        return true;
    }
}

/// <summary>
/// Differs from H264SdpParser in that ParseSdp always needs RTP/AVP for the video payload type and
/// reads no parameter sets. Its setup and transport parsers also store numeric client and server
/// ports.
/// </summary>
public class PlainSdpParser : RtspSessionBase2
{
    public PlainSdpParser()
        : base()
    {
    }

    public override bool ParseSdp(string msgStr, bool inSdp)
    {
        string prepMsg = (string)msgStr.Clone();
        prepMsg = prepMsg.Replace('\r', '%');
        prepMsg = prepMsg.Replace('\n', '%');

        string tempStr;

        string contentBase = TextParser.GetFieldValue(prepMsg, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' });
        if (!String.IsNullOrEmpty(contentBase))
        {
            this.ContentBase = contentBase;
        }

        //video
        prepMsg = TextParser.GetFieldValue(prepMsg, "video", new char[] { ' ' }, new char[] { });
        // As in the H.264 parser, this reads the trimmed video section.
        this.VideoPayloadText = TextParser.GetFieldValue(prepMsg, "0", new char[] { ' ' }, new char[] { ' ' });

        // The payload type always comes from the number after RTP/AVP, whatever inSdp is, and a
        // missing number returns false.
        tempStr = TextParser.GetFieldValue(prepMsg, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        if (!String.IsNullOrEmpty(tempStr))
        {
            this.VideoPayloadType = int.Parse(tempStr);
        }
        else
        {
            return false;
        }

        this.VideoTrackUrl = "track" + TextParser.GetFieldValue(prepMsg, "trac", new char[] { 'k' }, new char[] { '%', '?' });

        // The audio handling and its byte record match the H.264 parser, including the search
        // inside the narrowed video text.
        if (this.RequestedStreamType == RtspStreamType.AudioOnly || this.RequestedStreamType == RtspStreamType.VideoAndAudio)
        {
            prepMsg = TextParser.GetFieldValue(prepMsg, "audio", new char[] { ' ' }, new char[] { });
            tempStr = TextParser.GetFieldValue(prepMsg, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

            if (!String.IsNullOrEmpty(tempStr))
            {
                this.AudioPayloadType = int.Parse(tempStr);
                this.AudioTrackUrl = "track" + TextParser.GetFieldValue(prepMsg, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                prepMsg = prepMsg.ToLower();
                string aud = TextParser.GetFieldValue(prepMsg, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                //String-запись объекта AudioObject
                var objString = new System.IO.MemoryStream();
                var Stream1 = new System.IO.BinaryWriter(objString);
                string keyCodec = string.Empty;

                //Формирование сериализованных данных
                if (aud.Contains("mpeg"))
                {
                    keyCodec = Basic.Deprecated.EncodingFormats.MPEG4_AAC.ToString();
                    string mode = TextParser.GetFieldValue(prepMsg, "mode", new char[] { ';' }, new char[] { '%' });
                    Stream1.Write(keyCodec.Length);
                    Stream1.Write(System.Text.Encoding.UTF8.GetBytes(keyCodec));
                    Stream1.Write(System.Text.Encoding.UTF8.GetBytes(mode));
                }
                else if (aud.Contains("726"))
                {
                    keyCodec = Basic.Deprecated.EncodingFormats.G726.ToString();
                    string rate = TextParser.GetFieldValue(prepMsg, "726", new char[] { '-' }, new char[] { '/' });
                    Stream1.Write(keyCodec.Length);
                    Stream1.Write(System.Text.Encoding.UTF8.GetBytes(keyCodec));
                    Stream1.Write(System.Text.Encoding.UTF8.GetBytes(rate));
                }
                else if (aud.Contains("amr"))
                {
                    keyCodec = Basic.Deprecated.EncodingFormats.AMR.ToString();
                    Stream1.Write(keyCodec.Length);
                    Stream1.Write(System.Text.Encoding.UTF8.GetBytes(keyCodec));
                }
                else
                {
                    keyCodec = Basic.Deprecated.EncodingFormats.G711U.ToString();
                    Stream1.Write(keyCodec.Length);
                    Stream1.Write(System.Text.Encoding.UTF8.GetBytes(keyCodec));
                }

                this.AudioConfigBytes = new byte[objString.Length];
                objString.Seek(0, System.IO.SeekOrigin.Begin);
                objString.Read(this.AudioConfigBytes, 0, (int)objString.Length);

                Stream1.Close();
                objString.Close();

                this.ActualStreamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                this.ActualStreamType = RtspStreamType.VideoOnly;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        else
        {
            this.ActualStreamType = RtspStreamType.VideoOnly;
        }

        return true;
    }

    public override bool ParseSetupResponse(string msg, bool inInterleavedMode)
    {
        string temp = TextParser.GetFieldValue(msg, "timeout", new char[] { '=' }, new char[] { });
        if (String.IsNullOrEmpty(temp))
        {
            this.SessionTimeout = 15;
        }
        else
        {
            this.SessionTimeout = int.Parse(temp);
        }
        this.SessionId = TextParser.GetFieldValue(msg, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(this.SessionId))
        {
            return false;
        }
        this.RtpChannel = TextParser.GetFieldValue(msg, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (String.IsNullOrEmpty(this.RtpChannel))
        {
            this.RtpChannel = TextParser.GetFieldValue(msg, "client_port", new char[] { '=' }, new char[] { '-' });
            if (String.IsNullOrEmpty(this.RtpChannel))
            {
                return false;
            }
        }
        this.RtcpChannel = TextParser.GetFieldValue(msg, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(this.RtcpChannel))
        {
            this.RtcpChannel = TextParser.GetFieldValue(msg, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(this.RtcpChannel))
            {
                return false;
            }
        }

        // After the channels are settled, each half of client_port and server_port that is present
        // is parsed: "client_port=5000-5001;server_port=6970-6971" gives 5000, 5001, 6970 and
        // 6971. A missing half leaves its field unchanged, and non-numeric text makes int.Parse
        // throw.
        string cPort = TextParser.GetFieldValue(msg, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!String.IsNullOrEmpty(cPort)) this.ClientRtpPort = int.Parse(cPort);

        cPort = TextParser.GetFieldValue(msg, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(cPort)) this.ClientRtcpPort = int.Parse(cPort);

        cPort = TextParser.GetFieldValue(msg, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!String.IsNullOrEmpty(cPort)) this.ServerRtpPort = int.Parse(cPort);

        cPort = TextParser.GetFieldValue(msg, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(cPort)) this.ServerRtcpPort = int.Parse(cPort);

        return true;
    }

    public override bool ParseTransport(string msg, bool inInterleavedMode)
    {
        this.AudioRtpChannel = TextParser.GetFieldValue(msg, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (String.IsNullOrEmpty(this.AudioRtpChannel))
        {
            this.AudioRtpChannel = TextParser.GetFieldValue(msg, "client_port", new char[] { '=' }, new char[] { '-' });
            if (String.IsNullOrEmpty(this.AudioRtpChannel))
            {
                return false;
            }
        }

        this.AudioRtcpChannel = TextParser.GetFieldValue(msg, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(this.AudioRtcpChannel))
        {
            this.AudioRtcpChannel = TextParser.GetFieldValue(msg, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(this.AudioRtcpChannel))
            {
                return false;
            }
        }

        // Same optional port parsing as ParseSetupResponse, stored in the audio port fields.
        string cPort = TextParser.GetFieldValue(msg, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!String.IsNullOrEmpty(cPort)) this.AudioClientRtpPort = int.Parse(cPort);

        cPort = TextParser.GetFieldValue(msg, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(cPort)) this.AudioClientRtcpPort = int.Parse(cPort);

        cPort = TextParser.GetFieldValue(msg, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!String.IsNullOrEmpty(cPort)) this.AudioServerRtpPort = int.Parse(cPort);

        cPort = TextParser.GetFieldValue(msg, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(cPort)) this.AudioServerRtcpPort = int.Parse(cPort);

        return true;
    }
}
