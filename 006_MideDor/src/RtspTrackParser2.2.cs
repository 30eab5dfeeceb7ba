/*
 * Parses the RTSP DESCRIBE (SDP) and SETUP replies for a camera stream and stores what it finds in
 * fields inherited from RtspParserBase2. ParseSdp reads the video section first, including payload
 * type, track id, control URL and H.264 parameter sets. It then reads audio and metadata sections
 * only when RequestedStreamType asks for them, and sets NegotiatedStreamType from the StreamState
 * flags. The three transport parsers read the SETUP Transport header into RTP/RTCP channel or port
 * strings. ParseVideoTransport also reads the session id and timeout.
 */
using System;
using System.Linq;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using System.IO;
using Gardalor.Config;
using Basic.Deprecated;
using System.Text;
using System.Text.RegularExpressions;



/// <summary>
/// Text lookups all go through ConfigParser.ExtractValue, keyed by a marker string, with a set of
/// leading characters and a set of terminating characters.
/// </summary>
public class RtspTrackParser2 : RtspParserBase2
{
	/// <summary>
	/// Each array holds a byte-stream start code followed by the decoded SPS or PPS, so it can be
	/// placed directly in front of frame data.
	/// </summary>
	public byte[] VideoSpsBytes,VideoPpsBytes;
    public RtspTrackParser2()
    {
    }

    /// <summary>
    /// Returns false only when the video media line has no payload after RTP/AVP; missing audio or
    /// metadata only clears the StreamState flags and logs a warning.
    /// </summary>
    public override bool ParseSdp(string response, bool useRtpmap)
    {
		string sdp = (string)response.Clone();
        // Both CR and LF become '%', so the SDP is one line and '%' serves as the end-of-line
        // terminator in the lookups below.
        sdp = sdp.Replace("\r", "%");
        sdp = sdp.Replace("\n", "%");

        string videoPayload, audioPayload, metadataPayload;

        string contentBase = ConfigParser.ExtractValue(sdp,	"Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
        if (!string.IsNullOrEmpty(contentBase))
        {
            ContentBase = contentBase;
        }

        Regex rx = new Regex(@"m\s?=\s?video");
        Match mx = rx.Match(sdp);
        // sdp is reassigned here, so every later lookup, including the audio and metadata ones,
        // runs on the text returned for the video media line rather than on the whole reply. A
        // failed Match has an empty Value.
        sdp = ConfigParser.ExtractValue(sdp,				mx.Value, new char[] { ' ' }, new char[] { });

        MediaPort = ConfigParser.ExtractValue(sdp,				"0", new char[] { ' ' }, new char[] { ' ' });

        if (!useRtpmap)
        {
            // In an SDP media line such as m=video 0 RTP/AVP 96, the payload type is the number
            // after the RTP/AVP profile, here 96.
            videoPayload = ConfigParser.ExtractValue(sdp,				"RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(videoPayload))
            {
                VideoPayloadType = int.Parse(videoPayload);
            }
            else
            {
                return false;
            }
        }
        else
        {
            // Reads the number after the rtpmap colon, as in a=rtpmap:96 H264/90000. int.Parse
            // throws FormatException if this text is not a number, so this branch reports failure
            // by exception, not by returning false.
            VideoPayloadType = int.Parse(ConfigParser.ExtractValue(sdp,				"rtpmap", new char[] { ':' }, new char[] { ' ', 'H' }));
        }

		if (UseTrackIds)
        {
            // If nothing follows "trac", the result is exactly "track", and the videoID= form is
            // tried instead.
            VideoTrackId = "track" + ConfigParser.ExtractValue(sdp,					"trac", new char[] { 'k' }, new char[] { '%', '?' });
            if(VideoTrackId == "track")
            {
                VideoTrackId = "videoID=" + ConfigParser.ExtractValue(sdp,						"videoID", new char[] { '=' }, new char[] { '%', '?' });
            }
		}

        VideoControlUrl = ConfigParser.ExtractValue(sdp,			"control", new char[] { ':' }, new char[] { '%' });
        // Only absolute control values that contain "rtsp" are kept; any other value becomes an
        // empty string.
        VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";

        string parameterSets = "";
        string spsText = "";
        string ppsText = "";

        parameterSets = ConfigParser.ExtractValue(sdp,			"sprop-parameter-sets", new char[] { '=' }, new char[] { '%', '?', ' ', ';' });

        // sprop-parameter-sets is a comma list such as SPS,PPS. With a single entry only SPS is
        // set and ppsText stays empty. Entries after the second are ignored. Without HasConfig,
        // both texts stay empty.
        if (HasConfig)
        {
            string[] parts = parameterSets.Split(new char[] { ',' });
            if (parts.Length < 2)
            {
                spsText = parts[0];
            }
            else
            {
                spsText = parts[0];
                ppsText = parts[1];
            }
        }

        byte[] frameStart = FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.ByteStreamStart);
        // Both arrays are rebuilt on every call and replace the previous values.
        VideoSpsBytes = frameStart.ConcatBytes(Base64Decoder.Decode(spsText)).ToArray();
        VideoPpsBytes = frameStart.ConcatBytes(Base64Decoder.Decode(ppsText)).ToArray();
       
		// Clears the flags before the audio and metadata checks set them again for this reply.
		StreamState.Reset();
			
        if (RequestedStreamType == RtspStreamType.AudioOnly ||
            RequestedStreamType == RtspStreamType.VideoAndAudio ||
            RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            rx = new Regex(@"m\s?=\s?audio");
            mx = rx.Match(sdp);
            // With no audio media line, the Value of a failed match is empty, and audio is marked
            // as absent.
            if (!string.IsNullOrEmpty(mx.Value))
            {
                // Narrowing again moves the metadata lookup past the audio media line.
                sdp = ConfigParser.ExtractValue(sdp,					mx.Value, new char[] { ' ' }, new char[] { });

                audioPayload = ConfigParser.ExtractValue(sdp,					"RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(audioPayload))
                {
                    AudioPayloadType = int.Parse(audioPayload);

					if (UseTrackIds)
                    {
                        AudioTrackId = "track" + ConfigParser.ExtractValue(sdp,							"trac", new char[] { 'k' }, new char[] { '%', '?' });
                        if (AudioTrackId == "track")
                        {
                            AudioTrackId = "audioID=" + ConfigParser.ExtractValue(sdp,								"audioID", new char[] { '=' }, new char[] { '%', '?' });
                        }
					}

                    AudioControlUrl = ConfigParser.ExtractValue(sdp,						"control", new char[] { ':' }, new char[] { '%' });
                    AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";

                    // The lower-case copy lets codec names match regardless of case, e.g.
                    // MPEG4-GENERIC/16000 gives curCodec "mpeg4-generic", which matches "mpeg".
                    string lower = sdp.ToLower();


                    string curCodec = ConfigParser.ExtractValue(lower,						"rtpmap", new char[] { ' ' }, new char[] { '/' });
                    // AudioDecoderConfig layout: a 4-byte little-endian int
                    // (BinaryWriter.Write(int)) with the codec name's character count, then the
                    // name in UTF-8, then an optional parameter (mode or bitrate) with no length
                    // prefix, which takes up the rest of the buffer.
                    MemoryStream audioInfoStream = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(audioInfoStream);
                    string codecName = string.Empty;

                    if (curCodec.Contains("mpeg"))
                    {
                        codecName = EncodingFormats.Aac.ToString();
                        //обработка mode для mpeg
                        string mode = ConfigParser.ExtractValue(lower,							"mode", new char[] { ';' }, new char[] { '%' });

                        writer.Write(codecName.Length);
                        writer.Write(Encoding.UTF8.GetBytes(codecName));
                        writer.Write(Encoding.UTF8.GetBytes(mode));
                    }
                    else if (curCodec.Contains("726"))
                    {
                        codecName = EncodingFormats.G726_ADPCM_SIREN.ToString();
                        // For an rtpmap value like g726-32/8000, the text between '-' and '/' is
                        // the bitrate, "32".
                        string bitrate = ConfigParser.ExtractValue(lower,							"726", new char[] { '-' }, new char[] { '/' });

                        writer.Write(codecName.Length);
                        writer.Write(Encoding.UTF8.GetBytes(codecName));
                        writer.Write(Encoding.UTF8.GetBytes(bitrate));
                    }
                    else if (curCodec.Contains("amr"))
                    {
                        // The amr branch writes the G722_PCM_SIREN name with no parameter bytes.
                        codecName = EncodingFormats.G722_PCM_SIREN.ToString();
                        writer.Write(codecName.Length);
                        writer.Write(Encoding.UTF8.GetBytes(codecName));
                    }
                    else
                    {
                        // Any codec not matched above falls back to the PCM name, with no
                        // parameter.
                        codecName = EncodingFormats.PCM.ToString();
                        writer.Write(codecName.Length);
                        writer.Write(Encoding.UTF8.GetBytes(codecName));
                    }

                    AudioDecoderConfig = new byte[audioInfoStream.Length];
                    // Writing leaves the position at the end, so the stream is rewound before its
                    // full Length is copied into the config array.
                    audioInfoStream.Seek(0, SeekOrigin.Begin);
                    audioInfoStream.Read(AudioDecoderConfig, 0, (int)audioInfoStream.Length);
                    writer.Close();
                    audioInfoStream.Close();
                    StreamState.HasAudio = true;
                }
                else
                {
                    StreamState.HasAudio = false;
                    Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }
            else
            {
                StreamState.HasAudio = false;
                Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }

        if (RequestedStreamType == RtspStreamType.MetadataOnly ||
            RequestedStreamType == RtspStreamType.VideoAndMetadata ||
            RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            // In the video-audio-metadata case, sdp has already been narrowed past the audio media
            // line, so this search and the narrowing after "m=" run on that shorter text.
            rx = new Regex(@"m\s?=\s?audio");
            mx = rx.Match(sdp);

            sdp = ConfigParser.ExtractValue(sdp,				mx.Value, new char[] { ' ' }, new char[] { });
            sdp = ConfigParser.ExtractValue(sdp,				"m=", new char[] { ' ' }, new char[] { });

            metadataPayload = ConfigParser.ExtractValue(sdp,				"RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(metadataPayload))
            {
                MetadataPayloadType = int.Parse(metadataPayload);

				if (UseTrackIds)
                {
                    // Unlike video and audio, metadata has no fallback id when no track number is
                    // found.
                    MetadataTrackId = "track" + ConfigParser.ExtractValue(sdp,						"trac", new char[] { 'k' }, new char[] { '%', '?' });
                }
                        
                MetadataControlUrl = ConfigParser.ExtractValue(sdp,					"control", new char[] { ':' }, new char[] { '%' });
                MetadataControlUrl = MetadataControlUrl.Contains("rtsp") ? MetadataControlUrl : "";

                StreamState.HasMetadata = true;
            }
            else
            {
                StreamState.HasMetadata = false;
                Logger.Warn("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }

        // For a video-only request, both flags are cleared whatever the earlier steps left.
        if (RequestedStreamType == RtspStreamType.VideoOnly)
        {
            StreamState.HasAudio = false;
            StreamState.HasMetadata = false;
        }

        // Video is always assumed present, and the four branches cover every flag combination. For
        // example, a VideoAndAudio request whose reply has no audio line ends as VideoOnly.
        if (StreamState.HasMetadata && StreamState.HasAudio)
        {
            NegotiatedStreamType = RtspStreamType.VideoaAndAudioAndMetadata;
        }
        else if (StreamState.HasMetadata && !StreamState.HasAudio)
        {
            NegotiatedStreamType = RtspStreamType.VideoAndMetadata;
        }
        else if (!StreamState.HasMetadata && StreamState.HasAudio)
        {
            NegotiatedStreamType = RtspStreamType.VideoAndAudio;
        }
        else if (!StreamState.HasMetadata && !StreamState.HasAudio)
        {
            NegotiatedStreamType = RtspStreamType.VideoOnly;
        }

        return true;
    }

    /// <summary>
    /// Fields are set in order: timeout, session, RTP, then RTCP. A false return leaves any values
    /// already read in place.
    /// </summary>
    public override bool ParseVideoTransport(string response, bool option)
    {
        string time = ConfigParser.ExtractValue(response,			"timeout", new char[] { '=' }, new char[] { });
        if(string.IsNullOrEmpty(time))
        {
            // With no timeout in the reply, 15 is used; a reply such as Session: 1234;timeout=60
            // gives 60.
            SessionTimeout = 15;
        }
        else
        {
            SessionTimeout = int.Parse(time);
        }

        // The session id ends at ';' or the line end, so the timeout suffix is not part of it.
        SessionId = ConfigParser.ExtractValue(response,			"Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionId))
        {
            return false;
        }

        // TCP interleaved replies such as interleaved=0-1 give RTP channel "0". UDP replies fall
        // back to client_port, as in client_port=5000-5001, giving "5000".
        VideoRtpChannel = ConfigParser.ExtractValue(response,			"interleaved", new char[] { '=' }, new char[] { '-' });
        if (VideoRtpChannel == string.Empty)
        {
            VideoRtpChannel = ConfigParser.ExtractValue(response,				"client_port", new char[] { '=' }, new char[] { '-' });
            if (VideoRtpChannel == string.Empty)
            {
                return false;
            }
        }

        // The RTCP value is the number after the '-', "1" or "5001" in the examples above.
        VideoRtcpChannel = ConfigParser.ExtractValue(response,			"interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (VideoRtcpChannel == string.Empty)
        {
            VideoRtcpChannel = ConfigParser.ExtractValue(response,				"client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (VideoRtcpChannel == string.Empty)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Reads the audio SETUP reply with the same interleaved, then client_port rules as video, but
    /// without session or timeout.
    /// </summary>
    public override bool ParseAudioTransport(string response, bool option)
    {
        AudioRtpChannel = ConfigParser.ExtractValue(response,			"interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(AudioRtpChannel))
        {
            AudioRtpChannel = ConfigParser.ExtractValue(response,				"client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(AudioRtpChannel))
            {
                return false;
            }
        }

        AudioRtcpChannel = ConfigParser.ExtractValue(response,			"interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(AudioRtcpChannel))
        {
            AudioRtcpChannel = ConfigParser.ExtractValue(response,				"client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(AudioRtcpChannel))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Reads the metadata SETUP reply with the same channel rules. It returns false if either the
    /// RTP or the RTCP value is missing.
    /// </summary>
    public override bool ParseMetadataTransport(string response, bool option)
    {
        MetadataRtpChannel = ConfigParser.ExtractValue(response,			"interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(MetadataRtpChannel))
        {
            MetadataRtpChannel = ConfigParser.ExtractValue(response,				"client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(MetadataRtpChannel))
            {
                return false;
            }
        }

        MetadataRtcpChannel = ConfigParser.ExtractValue(response,			"interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(MetadataRtcpChannel))
        {
            MetadataRtcpChannel = ConfigParser.ExtractValue(response,				"client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(MetadataRtcpChannel))
            {
                return false;
            }
        }
        return true;
    }
}
