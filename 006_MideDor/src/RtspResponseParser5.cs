/*
 * Parses RTSP server replies for one streaming session and stores the results in the public fields
 * inherited from RtspParserBase6. ParseSdp reads the session description in this order: content
 * base, then the video payload type, track and control URLs, then an optional hex config that it
 * turns into ConfigBytes. Depending on RequestedStreamType it then reads the audio and metadata
 * sections, and it ends by setting NegotiatedStreamType. ParseSetupResponse, ParseTransportPorts
 * and ParseInterleavedChannels read the Session and Transport values into separate groups of
 * fields, and each first tries interleaved and then client_port. When a required value is missing
 * a method returns false, but fields it set before that point keep their new values.
 */
using System;
using System.Text;
using System.IO;
using Basic.Deprecated;
using MideDor.DevCon.Acumen.Basic.RTP.Core;


/// <summary>
/// The parser keeps state: its results live in base-class fields plus ConfigBytes, so a caller
/// reads those fields after a call returns true, and each call overwrites only the fields it
/// reaches.
/// </summary>
public class RtspResponseParser5 : RtspParserBase6
{
    /// <summary>
    /// Holds the decoded config bytes from the last SDP parse made with ConfigParsingEnabled; the
    /// array is at least 29 bytes long and is zero-padded when the hex text is shorter.
    /// </summary>
    public byte[] ConfigBytes; //Конфигурация Mpeg4

    public RtspResponseParser5()
    {
    }
    /// <summary>
    /// Returns false when the video section has no RTP/AVP payload type, or when
    /// ConfigParsingEnabled is set and there is no config value; otherwise it returns true. The
    /// option argument is not read. All sections are read from one shrinking copy of the text:
    /// after a media line is found, later searches only see the text after it, so the audio and
    /// metadata lookups depend on the video cut being made first.
    /// </summary>
    public override bool ParseSdp(string response, bool option)
    {
        string sdp = (string)response.Clone();
        // Both line-break characters become %, so a CRLF ends up as %%, and % serves as the
        // line-end delimiter for every lookup below.
        sdp = sdp.Replace("\r", "%");
        sdp = sdp.Replace("\n", "%");
        //ContentBase
        string item = ConfigParser.ExtractValue(sdp, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
        // If the header is absent, any earlier ContentBase stays in place.
        if (!string.IsNullOrEmpty(item))
        {
            this.ContentBase = item;
        }

       // The pattern allows one optional whitespace character on each side of the equals sign, so
       // both m=video and m = video match.
       System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"m\s?=\s?video");
        System.Text.RegularExpressions.Match match = reg.Match(sdp);
        // From here on sdp holds only the text after the video media line, so session-level
        // attributes before it can no longer be matched.
        sdp =  ConfigParser.ExtractValue(sdp, match.Value, new char[] { ' ' });

        this.VideoTrackId = ConfigParser.ExtractValue(sdp, "0", new char[] { ' ' }, new char[] { ' ' });

        string payloadType = ConfigParser.ExtractValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        if (!string.IsNullOrEmpty(payloadType))
        {
            // int.Parse throws if the token after RTP/AVP is not numeric; only an empty result
            // leads to the false return.
            this.VideoPayloadType = int.Parse(payloadType);
        }
        else
        {
            return false;
        }

        if (this.TrackControlEnabled)
        {
            // The lookup continues after 'trac' and its 'k', so a line a=control:trackID=1 gives
            // ID=1, and the stored value becomes trackID=1.
            this.VideoTrackUrl = "track" + ConfigParser.ExtractValue(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });
        }

        // Control имеет другой настрой -- не trackID, a control:
        VideoControlUrl = ConfigParser.ExtractValue(sdp, "control", new char[] { ':' }, new char[] { '%' });
        // Only values that contain rtsp are kept; a relative control such as trackID=1 leaves the
        // field empty.
        VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";

            if (ConfigParsingEnabled)
            {
                var configString = ConfigParser.ExtractValue(sdp, "config", new char[] { '=' }, new char[] {';', '%', '.', ',', ' ', '\t'});
                if (configString == String.Empty)
                {
                    return false;
                }
                // Upper-casing lets the switch below treat a to f the same as A to F.
                configString = configString.ToUpper();

                // Each character becomes one nibble value from 0 to 15; a character outside 0-9
                // and A-F matches no case and leaves its slot at 0.
                byte[] bytes = new byte[configString.Length];
                for (int i = 0; i < configString.Length; i++)
                {
                    switch (configString.Substring(i, 1))
                    {
                        case "0":
                            {
                                bytes[i] = 0;
                                break;
                            }
                        case "1":
                            {
                                bytes[i] = 1;
                                break;
                            }
                        case "2":
                            {
                                bytes[i] = 2;
                                break;
                            }
                        case "3":
                            {
                                bytes[i] = 3;
                                break;
                            }
                        case "4":
                            {
                                bytes[i] = 4;
                                break;
                            }
                        case "5":
                            {
                                bytes[i] = 5;
                                break;
                            }
                        case "6":
                            {
                                bytes[i] = 6;
                                break;
                            }
                        case "7":
                            {
                                bytes[i] = 7;
                                break;
                            }
                        case "8":
                            {
                                bytes[i] = 8;
                                break;
                            }
                        case "9":
                            {
                                bytes[i] = 9;
                                break;
                            }
                        case "A":
                            {
                                bytes[i] = 10;
                                break;
                            }
                        case "B":
                            {
                                bytes[i] = 11;
                                break;
                            }
                        case "C":
                            {
                                bytes[i] = 12;
                                break;
                            }
                        case "D":
                            {
                                bytes[i] = 13;
                                break;
                            }
                        case "E":
                            {
                                bytes[i] = 14;
                                break;
                            }
                        case "F":
                            {
                                bytes[i] = 15;
                                break;
                            }
                    }

                }

                // The array is never shorter than 29 bytes. Two nibbles form one byte, high nibble
                // first: for 1A2B the nibbles 1, 10, 2, 11 give 26 and 43, followed by 27 zero
                // bytes. With an odd length the last nibble is dropped, because Length / 2 rounds
                // down.
                byte[] config = new byte[Math.Max(29, bytes.Length / 2)];
                for (int j = 0; j < Math.Min(bytes.Length / 2, config.Length); j++)
                {
                    config[j] = (byte)(bytes[j * 2] * 16 + bytes[j * 2 + 1]);
                }

                this.ConfigBytes =config;
            }


        // Runs before AudioSupported and MetadataSupported are assigned below.
        MediaState.UpdatePreviousState(); // обновление предыдущих состояний потоков
        // Audio is looked up only when the requested type includes audio; for other types
        // AudioSupported keeps the value it had before this call, except that VideoOnly clears it
        // further down.
        if (this.RequestedStreamType == RtspStreamType.AudioOnly ||
                       this.RequestedStreamType ==  RtspStreamType.VideoAndAudio ||
                       this.RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
        reg = new System.Text.RegularExpressions.Regex(@"m\s?=\s?audio");
        match = reg.Match(sdp);
        // The search runs on the text already cut after the video line, so the audio section is
        // expected to follow the video one.
        sdp = ConfigParser.ExtractValue(sdp, match.Value, new char[] { ' ' });

        string audioPayload = ConfigParser.ExtractValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

        if (!string.IsNullOrEmpty(audioPayload))
        {
            // A payload type that is found marks audio as supported even when the codec below is
            // not recognised.
            this.AudioPayloadType = int.Parse(audioPayload);

            if (this.TrackControlEnabled)
            {
                this.AudioTrackUrl = "track" + ConfigParser.ExtractValue(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });
            }

            this.AudioControlUrl = ConfigParser.ExtractValue(sdp, "control", new char[] { ':' }, new char[] { '%' });
            this.AudioControlUrl = this.AudioControlUrl.Contains("rtsp") ? this.AudioControlUrl : "";

            // if there are rtpmap and fmtp for the audio
            string lowerString = sdp.ToLower();
            // The codec name comes from the lower-cased copy, so the Contains checks below use
            // lower-case names; the value ends at '/', which leaves out the clock rate.
            string codecName = ConfigParser.ExtractValue(lowerString,"rtpmap", new char[] { ' ' }, new char[] { '/' });
            // The AudioFormatHeader built here holds a 4-byte little-endian int with the length of
            // the format name, then the name's UTF-8 bytes. For MPEG and G.726 a mode string
            // follows with no length prefix, so its size is whatever remains. The length is a
            // character count, which equals the byte count for these ASCII enum names.
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            string formatName = string.Empty;
            // The checks run in order, so a name containing both mpeg and 726 is treated as MPEG,
            // and anything unmatched falls through to L16 PCM.
            if (codecName.Contains("mpeg"))
            {
                formatName = EncodingFormats.MpegAudio.ToString();
                string mode = ConfigParser.ExtractValue(lowerString, "mode", new char[] { ';' }, new char[] { '%' });
                writer.Write(formatName.Length);
                writer.Write(Encoding.UTF8.GetBytes(formatName));
                writer.Write(Encoding.UTF8.GetBytes(mode));
            }
            else if (codecName.Contains("726"))
            {
                formatName = EncodingFormats.G726AudioFormat.ToString();
                // For an rtpmap entry g726-32/8000 this yields 32.
                string mod = ConfigParser.ExtractValue(lowerString, "726", new char[] { '-' }, new char[] { '/' });
                writer.Write(formatName.Length);
                writer.Write(Encoding.UTF8.GetBytes(formatName));
                writer.Write(Encoding.UTF8.GetBytes(mod));

            }
            else if (codecName.Contains("amr"))
            {
                // For AmrAudio the header is 4 length bytes plus 8 name bytes, 12 in all.
                formatName = EncodingFormats.AmrAudio.ToString();
                writer.Write(formatName.Length);
                writer.Write(Encoding.UTF8.GetBytes(formatName));
            }
            else
            {
                formatName = EncodingFormats.L16PcmAudio.ToString();  // L16PcmAudio
                writer.Write(formatName.Length);
                writer.Write(Encoding.UTF8.GetBytes(formatName));
            }

			// The bytes are copied out before the writer and stream are closed, because a closed
			// MemoryStream can no longer be read.
			this.AudioFormatHeader = new byte[(int)stream.Length];
            stream.Seek(0, SeekOrigin.Begin);
            stream.Read(this.AudioFormatHeader, 0, (int)stream.Length);

            writer.Close();
            stream.Close();
			MediaState.AudioSupported = true;
        }
        else
        {
            MediaState.AudioSupported = false;
            Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
        }
        

        }
        
        // The metadata lookup cuts the remaining text at the audio media line and then at the next
        // m= line, so metadata is expected as the media section after audio. When audio was
        // requested, this search runs on text the audio step has already cut.
        if (this.RequestedStreamType == RtspStreamType.MetadataOnly || this.RequestedStreamType == RtspStreamType.VideoAndMetadata ||
              this.RequestedStreamType ==  RtspStreamType.VideoaAndAudioAndMetadata)
        {
            reg = new System.Text.RegularExpressions.Regex(@"m\s?=\s?audio");
            match = reg.Match(sdp);
            sdp = ConfigParser.ExtractValue(sdp, match.Value, new char[] { ' ' });

            // Metadata part after "m=audio"
            sdp = ConfigParser.ExtractValue(sdp, "m=", new char[] { ' ' });

            //RTP headers for Metadata packets
            string metadataPayload = ConfigParser.ExtractValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%','?', ' ' });

            if (!string.IsNullOrEmpty(metadataPayload))
            {
                // int.Parse throws on a non-numeric token; an empty one only marks metadata as
                // unsupported and does not make the method fail.
                this.MetadataPayloadType = int.Parse(metadataPayload);

                if (this.TrackControlEnabled)
                {
                    this.MetadataTrackUrl = "track" + ConfigParser.ExtractValue(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                }

                this.MetadataControlUrl = ConfigParser.ExtractValue(sdp, "control", new char[] { ':' }, new char[] { '%' });
                this.MetadataControlUrl = this.MetadataControlUrl.Contains("rtsp") ? this.MetadataControlUrl : "";

                MediaState.MetadataSupported = true;
            }
            else
            {
                MediaState.MetadataSupported = false;
                Logger.Warn("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
           

        }

        // VideoOnly forces both flags off, whatever their earlier values.
        if (this.RequestedStreamType == RtspStreamType.VideoOnly)
        {
            MediaState.AudioSupported = false;
            MediaState.MetadataSupported = false;
        }

        // The four branches cover every combination of the two flags, so NegotiatedStreamType is
        // always set here, and video is part of every outcome.
        if (MediaState.MetadataSupported && MediaState.AudioSupported)
            this.NegotiatedStreamType = RtspStreamType.VideoaAndAudioAndMetadata;
        else if(MediaState.MetadataSupported && !MediaState.AudioSupported)
            this.NegotiatedStreamType =  RtspStreamType.VideoAndMetadata;
        else if (!MediaState.MetadataSupported && MediaState.AudioSupported)
            this.NegotiatedStreamType = RtspStreamType.VideoAndAudio;
        else if (!MediaState.MetadataSupported && !MediaState.AudioSupported)
            this.NegotiatedStreamType = RtspStreamType.VideoOnly;



        return true;
    }
    /// <summary>
    /// Reads the timeout, Session and Transport values of a SETUP reply. Returns false when there
    /// is no Session value, or when neither interleaved nor client_port yields both channel
    /// numbers; SessionTimeout is already set by then. The option argument is not read.
    /// </summary>
    public override bool ParseSetupResponse(string response, bool option)
    {

        // Without a timeout= value the session timeout is 15 seconds; a non-numeric value makes
        // int.Parse throw.
        string timeoutStr = ConfigParser.ExtractValue(response, "timeout", new char[] { '=' });

        if (string.IsNullOrEmpty(timeoutStr))
            this.SessionTimeout = 15; // По умолчанию таймаут 15 сек, если сервер не указал иное
        else
            this.SessionTimeout = int.Parse(timeoutStr);


        //Session
        this.SessionId = ConfigParser.ExtractValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        // The Session value stops at ';' or a line break, so a trailing ;timeout=60 is not part of
        // SessionId.
        if (string.IsNullOrEmpty(this.SessionId))
        {
            return false;
        }


        // For interleaved=0-1 the RTP channel is 0 and the RTCP channel is 1; with UDP transport
        // the client_port pair, such as 5000-5001, is used instead.
        this.InterleavedRtpChannel = ConfigParser.ExtractValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(this.InterleavedRtpChannel))
        {
            this.InterleavedRtpChannel = ConfigParser.ExtractValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(this.InterleavedRtpChannel))
            {
                return false;
            }
        }

        this.InterleavedRtcpChannel = ConfigParser.ExtractValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(this.InterleavedRtcpChannel))
        {
            this.InterleavedRtcpChannel = ConfigParser.ExtractValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(this.InterleavedRtcpChannel))
            {
                return false;
            }
        }

        //для RTP Over UDP
        string s = ConfigParser.ExtractValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        // The UDP ports are optional, and a missing value leaves the earlier port field unchanged.
        // The client_port pair is read again here as integers, even if it already filled the
        // channel fields.
        if (!string.IsNullOrEmpty(s))
        {
            this.TransportClientRtpPort = int.Parse(s);
        }

        s = ConfigParser.ExtractValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(s))
        {
            this.TransportClientRtcpPort =  int.Parse(s);
        }

        s = ConfigParser.ExtractValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(s))
        {
         this.TransportServerRtpPort = int.Parse(s);
        }

        s = ConfigParser.ExtractValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(s))
        {
			this.TransportServerRtcpPort = int.Parse(s); 
        }

        return true;
    }
    /// <summary>
    /// Uses the same channel and port lookups as ParseSetupResponse, but stores them in the
    /// ChannelPair and Parsed port fields and skips Session and timeout; it returns false only when
    /// a channel number is missing.
    /// </summary>
    public override bool ParseTransportPorts(string response, bool option)
    {
        this.ChannelPairStart = ConfigParser.ExtractValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(this.ChannelPairStart))
        {
            this.ChannelPairStart = ConfigParser.ExtractValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(this.ChannelPairStart))
            {
                return false;
            }
        }

        this.ChannelPairEnd = ConfigParser.ExtractValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(this.ChannelPairEnd))
        {
            this.ChannelPairEnd = ConfigParser.ExtractValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(this.ChannelPairEnd))
            {
                return false;
            }
        }

        //для RTP Over UDP
       string s = ConfigParser.ExtractValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(s))
        {
            this.ParsedClientRtpPort = int.Parse(s);
        }

        s = ConfigParser.ExtractValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(s))
        {
            this.ParsedClientRtcpPort = int.Parse(s);
        }

        s = ConfigParser.ExtractValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(s))
        {
            this.ParsedServerRtpPort = int.Parse(s);
        }

        s = ConfigParser.ExtractValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(s))
        {
            this.ParsedServerRtcpPort = int.Parse(s);
        }

        return true;
    }
    /// <summary>
    /// Reads only the channel pair, with the same interleaved-then-client_port fallback, into
    /// InterleavedChannelStart and InterleavedChannelEnd; no port fields change.
    /// </summary>
    public override bool ParseInterleavedChannels(string response, bool option)
    {
        this.InterleavedChannelStart = ConfigParser.ExtractValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(this.InterleavedChannelStart))
        {
            this.InterleavedChannelStart = ConfigParser.ExtractValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(this.InterleavedChannelStart))
            {
                return false;
            }
        }

        this.InterleavedChannelEnd = ConfigParser.ExtractValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(this.InterleavedChannelEnd))
        {
            this.InterleavedChannelEnd = ConfigParser.ExtractValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(this.InterleavedChannelEnd))
            {
                return false;
            }
        }

        return true;
    }
}
