/*
 * Reads the text of RTSP replies into the fields of RtspParserBase5. ParseDescription works on a
 * copy of an SDP body. It narrows that copy after the video m= match to read the payload type,
 * track, control URL and hex config. Then, depending on the requested StreamType, it does the same
 * for the audio and metadata sections, and finally sets ResultStreamType2 from what it found.
 * ParseSessionHeader, ParseTransportPorts and ParseInterleavedChannels each read Transport values,
 * preferring interleaved channel numbers and falling back to client ports. Each method stores
 * values as it reads them and returns false at the first required value it cannot find, so fields
 * set before that point stay changed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MideDor.DevCon.Obdalix.Basic.RTP.Core;

/// <summary>
/// Parses SDP descriptions and RTSP responses of a stream session.
/// </summary>
public class SdpMediaParser2 : RtspParserBase5
{
    /// <summary>
    /// Bytes of the hex config value from the video section. It is written only when
    /// IsConfigEnabled is true and a config value is found, and it is then at least 29 bytes long.
    /// </summary>
    public byte[] ConfigBytes;

    /// <summary>
    /// Constructor
    /// </summary>
    public SdpMediaParser2()
    {
    }

    /// <summary>
    /// Handles SDP.
    /// </summary>
    /// <param name="str">RTSP answer string</param>
    /// <param name="ignore_auth">If authentication failed, still use the response.</param>
    /// <returns>Boolean</returns>
    public override bool ParseDescription(string str, bool ignore_auth)
    {
        string _str = (string)str.Clone();
        // CR and LF both become '%', so later lookups can use '%' as the one end-of-line
        // delimiter; a CRLF pair turns into "%%".
        _str = _str.Replace('\r', '%');
        _str = _str.Replace('\n', '%');

        // Content-Base is read up to the line end; an empty result keeps any ContentBase3 left by
        // an earlier call.
        string cb = StringHandler.GetFieldValue(_str, "Content-Base", new Char[] { ':', ' ' }, new Char[] { '%' }).Trim();

        if (!string.IsNullOrEmpty(cb))
            this.ContentBase3 = cb;

        //m=video 0 RTP/AVP 96...
        Regex regex_vid = new Regex(@"m\s?=\s?video");
        // The pattern allows one optional whitespace on either side of '=', so "m=video" and "m =
        // video" both match. The matched text becomes the key, and _str is replaced by what
        // GetFieldValue returns for it, so later lookups search only that text.
        Match match_vid = regex_vid.Match(_str);
        _str = StringHandler.GetFieldValue(_str, match_vid.Value, new char[] { ' ' }, new char[] { });

        // The key is the literal text "0", which in the sample line above is the port token; the
        // value after it becomes StaticPayloadType.
        this.StaticPayloadType = StringHandler.GetFieldValue(_str, "0", new char[] { ' ' }, new char[] { ' ' });
        // The payload type ends at a space, '%' or '?', so "RTP/AVP 96%" gives "96".
        string tstr = StringHandler.GetFieldValue(_str, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

        // No payload type ends the parse with false; int.Parse throws on text that is not a
        // number.
        if (!string.IsNullOrEmpty(tstr))
            this.VideoPayloadType2 = int.Parse(tstr);
        else return false;

        // The key "trac" with start char 'k' makes the value begin after "track", so "track1%"
        // yields "1" and VideoTrackUrl becomes "track1".
        if (this.UseTrackIds)
            this.VideoTrackUrl = "track" + StringHandler.GetFieldValue(_str, "trac", new Char[] { 'k' }, new Char[] { '%', '?' });

        this.VideoControlUrl2 = StringHandler.GetFieldValue(_str, "control", new Char[] { ':' }, new Char[] { '%' });
        // Only a value containing "rtsp" is kept; a relative control such as "trackID=1" leaves
        // VideoControlUrl2 empty.
        this.VideoControlUrl2 = this.VideoControlUrl2.Contains("rtsp") ? this.VideoControlUrl2 : "";

        // Handling ASCII HEX config data
        if (this.IsConfigEnabled == true)
        {
            // VOS (Visual Object Sequence)/VOL (Video object layer) header (starter header) that gives information about encoding and profiles
            string str_conf = StringHandler.GetFieldValue(_str, "config", new Char[] { '=' }, new Char[] { ';', '%', '.', ',', ' ', '\t' });
           
            // With IsConfigEnabled set, a missing config value fails the whole description before
            // any audio or metadata section is read.
            if (str_conf == string.Empty)
            {
                 return false;
            }
            // Upper-casing lets lowercase hex digits match the cases below; any other character
            // falls to default and stays 0, since a new byte array starts zeroed.
            str_conf = str_conf.ToUpper();
            byte[] byte_lst = new byte[str_conf.Length];
            for (int i = 0; i < str_conf.Length; i++)
            {
                switch (str_conf.Substring(i, 1))
                {
                    case "0":
                        byte_lst[i] = 0;
                        break;
                    case "1":
                        byte_lst[i] = 1;
                        break;
                    case "2":
                        byte_lst[i] = 2;
                        break;
                    case "3":
                        byte_lst[i] = 3;
                        break;
                    case "4":
                        byte_lst[i] = 4;
                        break;
                    case "5":
                        byte_lst[i] = 5;
                        break;
                    case "6":
                        byte_lst[i] = 6;
                        break;
                    case "7":
                        byte_lst[i] = 7;
                        break;
                    case "8":
                        byte_lst[i] = 8;
                        break;
                    case "9":
                        byte_lst[i] = 9;
                        break;
                    case "A":
                        byte_lst[i] = 10;
                        break;
                    case "B":
                        byte_lst[i] = 11;
                        break;
                    case "C":
                        byte_lst[i] = 12;
                        break;
                    case "D":
                        byte_lst[i] = 13;
                        break;
                    case "E":
                        byte_lst[i] = 14;
                        break;
                    case "F":
                        byte_lst[i] = 15;
                        break;
                    default:
                        break;
                }
            }
            // Each pair of digits makes one byte, high digit first, and an odd trailing digit is
            // dropped by the integer division. Example: "000001b0" gives digits 0,0,0,0,0,1,11,0
            // and then the bytes 00 00 01 B0, placed in a 29-byte array whose other 25 bytes stay
            // zero. The Min bound keeps the loop inside resultarr.
            byte[] resultarr = new byte[Math.Max(29, byte_lst.Length / 2)];
            for (int i = 0; i < Math.Min(byte_lst.Length / 2, resultarr.Length); i++)
            {
                resultarr[i] = (byte)(byte_lst[i * 2] * 16 + byte_lst[i * 2 + 1]);
            }

            this.ConfigBytes = resultarr;
        }
        // Flags start from Reset on every call that reaches this point, so a previous parse does
        // not carry HasAudio or ResponseReceived into this result.
        this.MediaFlags.Reset();
        // The audio section is read only when the requested StreamType includes audio.
        if (this.StreamType == RtspStreamType.AudioOnly || this.StreamType == RtspStreamType.VideoAndAudio || this.StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            regex_vid = new Regex(@"m\s?=\s?audio");
            match_vid = regex_vid.Match(_str);
            // _str is narrowed again after the audio m= match, so the payload, track and control
            // lookups below read the audio section.
            _str = StringHandler.GetFieldValue(_str, match_vid.Value, new char[] { ' ' }, new char[] { });

            tstr = StringHandler.GetFieldValue(_str, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(tstr))
            {
                this.AudioPayloadType2 = int.Parse(tstr);
                
                if (this.UseTrackIds)
                    this.AudioTrackUrl = "track" + StringHandler.GetFieldValue(_str, "trac", new Char[] { 'k' }, new Char[] { '%', '?' });
                
                this.AudioControlUrl2 = StringHandler.GetFieldValue(_str, "control", new Char[] { ':' }, new Char[] { '%' });
                this.AudioControlUrl2 = this.AudioControlUrl2.Contains("rtsp") ? this.AudioControlUrl2 : "";
                //get the rtpmap..."
                //a=rtpmap:0 PCMU/8000
                //a=rtpmap:8 PCMA/8000
                //OR
                //a=rtpmap:97 speex/16000
                //a=rtpmap:98 L16/8000/2
                string orgstr = _str.ToLower();
                // Lowercasing lets codec names be compared in one case. The rtpmap value runs from
                // the first space to the first '/', so "a=rtpmap:97 MPEG4-GENERIC/16000" gives
                // "mpeg4-generic".
                string rstr = StringHandler.GetFieldValue(orgstr, "rtpmap", new Char[] { ' ' }, new Char[] { '/' });

                // AudioSpecificConfig is built as a 4-byte little-endian int holding the character
                // count of the codec name, then the UTF-8 bytes of that name. For AAC the mode
                // text follows, and for G.726 the bit-rate text, neither with a length of its own.
                MemoryStream ms = new MemoryStream();
                BinaryWriter bw = new BinaryWriter(ms);

                string arCodec = string.Empty;
                // The codec is chosen by substring in this order: "mpeg", then "726", then "amr";
                // anything else, including an empty rtpmap value, is recorded as G711_Ulaw.
                if (rstr.Contains("mpeg"))
                {
                    arCodec = Basic.Deprecated.EncodingFormats.AAC.ToString();
                    // The mode value starts after ';' and runs to the line end marked by '%'.
                    string mode = StringHandler.GetFieldValue(orgstr, "mode", new Char[] { ';' }, new Char[] { '%' });

                    bw.Write(arCodec.Length);
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(arCodec));
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(mode));
                }
                else if (rstr.Contains("726"))
                {
                    arCodec = Basic.Deprecated.EncodingFormats.ADPCM_726.ToString();
                    // For a name like "g726-32/8000" the bit rate is the text between '-' and '/',
                    // here "32".
                    string bit_rate = StringHandler.GetFieldValue(orgstr, "726", new Char[] { '-' }, new Char[] { '/' });
  
                    bw.Write(arCodec.Length);
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(arCodec));
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(bit_rate));

                }
                else if (rstr.Contains("amr"))
                {
                    arCodec = Basic.Deprecated.EncodingFormats.AMR.ToString();
          
                    bw.Write(arCodec.Length);
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(arCodec));
                }
                else
                {
                    arCodec = Basic.Deprecated.EncodingFormats.G711_Ulaw.ToString();

                    bw.Write(arCodec.Length);
                    bw.Write(System.Text.Encoding.UTF8.GetBytes(arCodec));
                }
                // The stream is rewound and its whole content copied into AudioSpecificConfig
                // before the writer and stream are closed.
                this.AudioSpecificConfig = new byte[(int)ms.Length];
                ms.Seek(0, SeekOrigin.Begin);
                ms.Read(this.AudioSpecificConfig, 0, (int)ms.Length);

                bw.Close();
                ms.Close();
                this.MediaFlags.HasAudio = true;
            }
            else
            {
                // A missing audio payload type does not fail the parse; it only clears HasAudio
                // and logs an error.
                this.MediaFlags.HasAudio = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        // Metadata presence is kept in MediaFlags.ResponseReceived, which the mapping below reads
        // as metadata found.
        if (this.StreamType == RtspStreamType.MetadataOnly || this.StreamType == RtspStreamType.VideoAndMetadata || this.StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            regex_vid = new Regex(@"m\s?=\s?audio");
            match_vid = regex_vid.Match(_str);
            // _str is moved past the audio m= match and then past the next "m=", so the lookups
            // below read the section after that.
            _str = StringHandler.GetFieldValue(_str, match_vid.Value, new char[] { ' ' }, new char[] { });
            _str = StringHandler.GetFieldValue(_str, "m=", new char[] { ' ' }, new char[] { });

            tstr = StringHandler.GetFieldValue(_str, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(tstr))
            {
                this.MetadataPayloadType = int.Parse(tstr);

                if (this.UseTrackIds)
                    this.MetadataTrackUrl = "track" + StringHandler.GetFieldValue(_str, "trac", new Char[] { 'k' }, new Char[] { '%', '?' });

                this.MetadataControlUrl2 = StringHandler.GetFieldValue(_str, "control", new Char[] { ':' }, new Char[] { '%' });
                this.MetadataControlUrl2 = this.MetadataControlUrl2.Contains("rtsp") ? this.MetadataControlUrl2 : "";
                // ResponseReceived is true only when that section had a payload type; as with
                // audio, a missing one logs instead of failing.
                this.MediaFlags.ResponseReceived = true;
            }
            else
            {
                this.MediaFlags.ResponseReceived = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }
        // A video-only request forces both flags false, whatever Reset left.
        if (this.StreamType == RtspStreamType.VideoOnly)
        {
            this.MediaFlags.HasAudio = false;
            this.MediaFlags.ResponseReceived = false;
        }
        // The four branches cover every combination of the two flags, so ResultStreamType2 is
        // always set. Example: StreamType VideoaAndAudioAndMetadata with an audio payload type but
        // none for metadata gives HasAudio true and ResponseReceived false, so the result is
        // VideoAndAudio.
        if (this.MediaFlags.ResponseReceived && this.MediaFlags.HasAudio)
        {
            ResultStreamType2 = RtspStreamType.VideoaAndAudioAndMetadata;
        }
        else if (this.MediaFlags.ResponseReceived && !this.MediaFlags.HasAudio)
        {
            ResultStreamType2 = RtspStreamType.VideoAndMetadata;
        }
        else if (!this.MediaFlags.ResponseReceived && this.MediaFlags.HasAudio)
        {
            ResultStreamType2 = RtspStreamType.VideoAndAudio;
        }
        else if (!this.MediaFlags.ResponseReceived && !this.MediaFlags.HasAudio)
        {
            ResultStreamType2 = RtspStreamType.VideoOnly;
        }
        return true;
    }

    /// <summary>
    /// Reads the timeout, session id and transport values of one reply; a false return can leave
    /// the fields read before it updated.
    /// </summary>
    public override bool ParseSessionHeader(string response, bool ignore_auth)
    {
        // No end char is passed for timeout, so the value is whatever GetFieldValue returns after
        // "timeout="; an absent value falls back to 15 seconds, and a non-numeric one makes
        // int.Parse throw.
        string timeOut = StringHandler.GetFieldValue(response, "timeout", new Char[] { '=' }, new Char[] { });

        if (String.IsNullOrEmpty(timeOut))
            this.TimeoutSeconds = 15;
        else
            this.TimeoutSeconds = int.Parse(timeOut);

        // The session id stops at ';' or a line break, so a trailing ";timeout=60" is left out; an
        // empty id fails the call.
        this.SessionId2 = StringHandler.GetFieldValue(response, "Session", new Char[] { ':' }, new Char[] { ';', '\n', '\r' });

        if (string.IsNullOrEmpty(this.SessionId2))
            return false;

        // The first value comes from interleaved= and falls back to client_port=, so it can be a
        // channel or a port number; if both are missing, the call fails.
        this.InterleavedFirst = StringHandler.GetFieldValue(response, "interleaved", new Char[] { '=' }, new Char[] { '-' });

        if (String.IsNullOrEmpty(this.InterleavedFirst))
        {
            this.InterleavedFirst = StringHandler.GetFieldValue(response, "client_port", new Char[] { '=' }, new Char[] { '-' });

            if (String.IsNullOrEmpty(this.InterleavedFirst))
                return false;
        }

        // The second value is the part after '-', up to ';' or the line end; "interleaved=0-1;"
        // gives "0" above and "1" here.
        this.InterleavedSecond = StringHandler.GetFieldValue(response, "interleaved", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });

        if (String.IsNullOrEmpty(this.InterleavedSecond))
        {
            this.InterleavedSecond = StringHandler.GetFieldValue(response, "client_port", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });

            if (String.IsNullOrEmpty(this.InterleavedSecond))
                return false;
        }

        // Ports are parsed only when present, so absent ones keep their previous values; text that
        // is not a number makes int.Parse throw.
        string str_int = StringHandler.GetFieldValue(response, "client_port", new Char[] { '=' }, new Char[] { '-' });

        if (!String.IsNullOrEmpty(str_int))
            this.ClientRtpPort = int.Parse(str_int);

        str_int = StringHandler.GetFieldValue(response, "client_port", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });

        if (!String.IsNullOrEmpty(str_int))
            this.ClientRtcpPort = int.Parse(str_int);

        str_int = StringHandler.GetFieldValue(response, "server_port", new Char[] { '=' }, new Char[] { '-' });

        if (!String.IsNullOrEmpty(str_int))
            this.ServerRtpPort = int.Parse(str_int);

        str_int = StringHandler.GetFieldValue(response, "server_port", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });

        if (!String.IsNullOrEmpty(str_int))
            this.ServerRtcpPort = int.Parse(str_int);

        return true;
    }
    /// <summary>
    /// Makes the same lookups as ParseSessionHeader without the timeout and session id, but stores
    /// into ChannelStartA/ChannelEndA and the Fallback port fields, so its results sit beside those
    /// of ParseSessionHeader.
    /// </summary>
    public override bool ParseTransportPorts(string response, bool ignore_auth)
    {
        this.ChannelStartA = StringHandler.GetFieldValue(response, "interleaved", new Char[] { '=' }, new Char[] { '-' });

        if (String.IsNullOrEmpty(this.ChannelStartA))
        {
            this.ChannelStartA = StringHandler.GetFieldValue(response, "client_port", new Char[] { '=' }, new Char[] { '-' });

            if (String.IsNullOrEmpty(this.ChannelStartA))
                return false;
        }
        this.ChannelEndA = StringHandler.GetFieldValue(response, "interleaved", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });

        if (String.IsNullOrEmpty(this.ChannelEndA))
        {
            this.ChannelEndA = StringHandler.GetFieldValue(response, "client_port", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });

            if (String.IsNullOrEmpty(this.ChannelEndA))
                return false;
        }
        string str_int = StringHandler.GetFieldValue(response, "client_port", new Char[] { '=' }, new Char[] { '-' });

        if (!String.IsNullOrEmpty(str_int))
            this.ClientRtpPortFallback = int.Parse(str_int);

        str_int = StringHandler.GetFieldValue(response, "client_port", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });

        if (!String.IsNullOrEmpty(str_int))
            this.ClientRtcpPortFallback = int.Parse(str_int);

        str_int = StringHandler.GetFieldValue(response, "server_port", new Char[] { '=' }, new Char[] { '-' });

        if (!String.IsNullOrEmpty(str_int))
            this.ServerRtpPortFallback = int.Parse(str_int);

        str_int = StringHandler.GetFieldValue(response, "server_port", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });

        if (!String.IsNullOrEmpty(str_int))
            this.ServerRtcpPortFallback = int.Parse(str_int);

        return true;
    }
    /// <summary>
    /// Keeps only the channel pair, in ChannelStartB/ChannelEndB, with the same
    /// interleaved-then-client_port fallback; no ports are read here.
    /// </summary>
    public override bool ParseInterleavedChannels(string response, bool ignore_auth)
    {
        this.ChannelStartB = StringHandler.GetFieldValue(response, "interleaved", new Char[] { '=' }, new Char[] { '-' });
        
        if (String.IsNullOrEmpty(this.ChannelStartB))
        {
            this.ChannelStartB = StringHandler.GetFieldValue(response, "client_port", new Char[] { '=' }, new Char[] { '-' });

            if (String.IsNullOrEmpty(this.ChannelStartB))
                return false;
        }
        this.ChannelEndB = StringHandler.GetFieldValue(response, "interleaved", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });

        if (String.IsNullOrEmpty(this.ChannelEndB))
        {
            this.ChannelEndB = StringHandler.GetFieldValue(response, "client_port", new Char[] { '-' }, new Char[] { ';', '\n', '\r' });

            if (String.IsNullOrEmpty(this.ChannelEndB))
                return false;
        }
        return true;
    }

}
