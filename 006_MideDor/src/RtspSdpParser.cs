/*
 * Reads RTSP reply text into members of the parser base. The DESCRIBE reply gives the content
 * base, per-media payload types, track ids, control URLs and an audio codec blob, and the SETUP
 * replies give session, timeout, channel and port numbers. Every value is pulled by
 * StringParser.GetFieldValue with a key plus start and end delimiter characters. The DESCRIBE
 * parse narrows its working text step by step, video first, then audio, then metadata, so each
 * later section is searched only in what the earlier step kept. Numbers go through int.Parse, so a
 * non-numeric value throws instead of returning false.
 */
using System.Text.RegularExpressions;
using Basic;
using Basic.Deprecated;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

using System;
using System.IO;
using System.Net.Sockets;

public class RtspSdpParser : RtspParserBase
{
    public RtspSdpParser() : base()
    {
    }

    /// <summary>
    /// Returns false only when the video media line yields no RTP/AVP payload type. That return
    /// comes before Tracks.Reset, so Tracks keeps its earlier state in that case. Missing audio or
    /// metadata is only logged, and ResolvedStreamType then names the tracks actually found.
    /// </summary>
    public override bool ParseDescribeResponse(string response, bool option)
    {
        // Test content:
        // Content-Base: rtsp://<host>:5544/0?transportmode=unicast&profile=Profile_0&sessiontimeout=15&streamtype=multicast
        // v=0
        // o=StreamingServer 3331435948 1116907222000 IN IP4 0.0.0.0
        // s=CameraInfo
        // t=0 0
        // a=control:*
        // a=range:npt=now-
        // a=type:broadcast
        // a=length:npt=0
        // m=video 0 RTP/AVP 96
        // c=IN IP4 0.0.0.0
        // a=framerate:24.000000
        // a=range:npt=now-
        // a=fmtp:96 packetization-mode=1;profile-level-id=4D0029;sprop-parameter-sets=Z00AKZpkAUAW6QEAAAMAQAAADwPGDGo=,aO48gA==
        // a=rtpmap:96 H264/90000

        string text = (string)response.Clone();
        // CR and LF both become '%', so '%' works as the end delimiter for every line whatever
        // breaks the server used; a CRLF pair turns into '%%'.
        text = text.Replace("\r", "%");
        text = text.Replace("\n", "%");

        // Content-Base: rtsp://<host>:5544/0?transportmode=unicast&profile=Profile_0&sessiontimeout=15&streamtype=multicast
        string contentBase = StringParser.GetFieldValue(text, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
        if (!string.IsNullOrEmpty(contentBase))
        {
            ContentBase = contentBase;
        }

        // m=video 0 RTP/AVP 96
        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"m\s?=\s?video");
        // The pattern also accepts whitespace around '=', as in 'm = video'. The matched text
        // becomes the key, and text is replaced by the lookup's result, so all later lookups
        // search only that narrowed text and not the lines before it.
        System.Text.RegularExpressions.Match rex_match = regex.Match(text);
        text = StringParser.GetFieldValue(text, rex_match.Value, new char[] { ' ' }, new char[0]);

        VideoPayloadLabel = StringParser.GetFieldValue(text, "0", new char[] { ' ' }, new char[] { ' ' });

        // RTP/AVP
        string rtp_avp = StringParser.GetFieldValue(text, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        if (!string.IsNullOrEmpty(rtp_avp))
        {
            // For 'm=video 0 RTP/AVP 96' the value after 'RTP/AVP' ends at the next space, '%' or
            // '?', giving 96.
            VideoPayloadType = int.Parse(rtp_avp);
        }
        else
        {
            return (false);
        }

        // If multiple tracks, we parse the id
        if (HasMultipleTracks)
        {
            // The digits between 'k' and a line end or '?' after "trac" are read and "track" is
            // put back in front, e.g. '.../track2%' gives "track2". Below, a control value without
            // "rtsp", such as '*', is stored as empty.
            VideoTrackId = "track" + StringParser.GetFieldValue(text, "trac", new char[] { 'k' }, new char[] { '%', '?' });
        }

        //a=control:rtsp://<host>/p2p/mpeg4/track3  
        VideoControl = StringParser.GetFieldValue(text, "control", new char[] { ':' }, new char[] { '%' });

        // Parse urls, match: rtsp://<host>/p2p/mpeg4/track2   
        //a=control:*
        VideoControl = VideoControl.Contains("rtsp") ? VideoControl : "";

        // Перед вычитыванием аудио и метаданных сбросим результат предыдущей сессии, он мог остаться
        Tracks.Reset();

        // ---------------------------------АУДИО--------------------------------------------------------
        if (StreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.AudioOnly || StreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio || StreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata)
        {
            // m=audio 0 RTP/AVP 97
            regex = new System.Text.RegularExpressions.Regex(@"m\s?=\s?audio");
            // Audio is searched only when StreamType includes audio; otherwise HasAudio keeps the
            // value it has after Tracks.Reset.
            rex_match = regex.Match(text);
            if (!string.IsNullOrEmpty(rex_match.Value))
            {
                // Narrowing again makes the audio payload type, track id and control come from the
                // audio media line onward, not from the video section.
                text = StringParser.GetFieldValue(text, rex_match.Value, new char[] { ' ' }, new char[0]);

                string audio_rtp_avp = StringParser.GetFieldValue(text, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(audio_rtp_avp))
                {
                    AudioPayloadType = int.Parse(audio_rtp_avp);

                    if (HasMultipleTracks)
                    {
                        AudioTrackId = "track" + StringParser.GetFieldValue(text, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                    }

                    //a=control:rtsp://<host>/p2p/mpeg4/track3  
                    AudioControl = StringParser.GetFieldValue(text, "control", new char[] { ':' }, new char[] { '%' });
                    //a=control:*
                    AudioControl = AudioControl.Contains("rtsp") ? AudioControl : "";

                    // ---- audio config -----------------------
                    string lowerText = text.ToLower();
                    // Lowercasing makes the codec checks below case-insensitive. For 'a=rtpmap:97
                    // G726-32/8000' the value between the space and '/' is 'g726-32', which
                    // contains "726".
                    string rtpmap = StringParser.GetFieldValue(lowerText, "rtpmap", new char[] { ' ' }, new char[] { '/' });
                    MemoryStream memory_stream = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(memory_stream);

                    // mpeg4-generic/32000/2
                    string format = string.Empty;
                    // AudioExtraData layout: a 4-byte little-endian int with the format name's
                    // character count, then the name in UTF-8, then the MPEG mode or the G726
                    // bitrate text in UTF-8 with no length or terminator. AMR and the fallback
                    // write only the name. Any rtpmap without "mpeg", "726" or "amr", even an
                    // empty one, becomes PCM_A.
                    if (rtpmap.Contains("mpeg"))
                    {
                        format = EncodingFormats.MPEG_4_AUDIO.ToString();

                        //a=fmtp:96 profile-level-id=15;config=1390;streamtype=5;mode=AAC-hbr;sizelength=13;indexlength=3;indexdeltalength=3
                        string mode = StringParser.GetFieldValue(lowerText, "mode", new char[] { ';' }, new char[] { '%' }); // mode

                        // stream parameters
                        writer.Write(format.Length);
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(format)); // audio format
                        // mode
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(mode));
                    }
                    else if (rtpmap.Contains("726"))
                    {
                        // a=rtpmap:97 G726-32/8000
                        format = EncodingFormats.G726.ToString();
                        // Continuing the rtpmap example, the text between '-' and '/' after "726"
                        // is "32".
                        string bitrate = StringParser.GetFieldValue(lowerText, "726", new char[] { '-' }, new char[] { '/' });

                        // компрессия
                        writer.Write(format.Length);
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(format));

                        // поток
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(bitrate));
                    }
                    else if (rtpmap.Contains("amr"))
                    {
                        format = EncodingFormats.AMR.ToString();

                        // компрессия
                        writer.Write(format.Length);
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(format));
                    }
                    else
                    {
                        format = EncodingFormats.PCM_A.ToString();

                        // компрессия
                        writer.Write(format.Length);
                        writer.Write(System.Text.Encoding.UTF8.GetBytes(format));
                    }

                    AudioExtraData = new byte[memory_stream.Length];
                    // Writing left the stream position at its end, so it is moved back to 0 before
                    // the whole stream is read into AudioExtraData.
                    memory_stream.Seek(0, System.IO.SeekOrigin.Begin);
                    memory_stream.Read(AudioExtraData, 0, (int)memory_stream.Length);

                    writer.Close();
                    memory_stream.Close();
                    // -----------------------------------------

                    // Info found
                    Tracks.HasAudio = true;
                }
                else
                {
                    Tracks.HasAudio = false;
                    // Logged both when there is no audio media line and when that line has no
                    // payload type; parsing goes on and the method can still return true.
                    Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }
            else
            {
                Tracks.HasAudio = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }

        // ---------------------------------МЕТАДАННЫЕ--------------------------------------------------------
        if (StreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.MetadataOnly || StreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata || StreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata)
        {
            // Starts from the current text, which the audio branch may already have narrowed.
            // Skipping past an audio media line and then to the next "m=" makes the metadata
            // payload type come from a media line after the audio one.
            regex = new System.Text.RegularExpressions.Regex(@"m\s?=\s?audio");
            rex_match = regex.Match(text);
            text = StringParser.GetFieldValue(text, rex_match.Value, new char[] { ' ' }, new char[0]);
            text = StringParser.GetFieldValue(text, "m=", new char[] { ' ' }, new char[0]);

            string meta_rtp_avp = StringParser.GetFieldValue(text, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(meta_rtp_avp))
            {
                MetadataPayloadType = int.Parse(meta_rtp_avp);

                if (HasMultipleTracks)
                {
                    MetadataTrackId = "track" + StringParser.GetFieldValue(text, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                }

                //a=control:rtsp://<host>/p2p/mpeg4/track3  
                MetadataControl = StringParser.GetFieldValue(text, "control", new char[] { ':' }, new char[] { '%' });
                //a=control:*
                MetadataControl = MetadataControl.Contains("rtsp") ? MetadataControl : "";

                Tracks.HasMetadata = true;
            }
            else
            {
                Tracks.HasMetadata = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }

        // VideoOnly enters neither block above, and clearing both flags here makes the mapping
        // below give VideoOnly. Example: VideoaAndAudioAndMetadata with an audio line but no
        // metadata payload type ends as VideoAndAudio.
        if (StreamType == MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly)
        {
            Tracks.HasAudio = false;
            Tracks.HasMetadata = false;
        }

        // ---------------------------------------------------------------------------------------------
        if (Tracks.HasMetadata && Tracks.HasAudio) ResolvedStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoaAndAudioAndMetadata;
        else if (Tracks.HasMetadata && !Tracks.HasAudio) ResolvedStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndMetadata;
        else if (!Tracks.HasMetadata && Tracks.HasAudio) ResolvedStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio;
        else if (!Tracks.HasMetadata && !Tracks.HasAudio) ResolvedStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly;

        return (true);
    }

    /// <summary>
    /// Returns false when no Session value is found, or when neither interleaved nor client_port
    /// gives both a start and an end. The channel pair is stored in AudioInterleavedStart/End, and
    /// the four unprefixed port members are set only when present.
    /// </summary>
    public override bool ParseVideoSetupResponse(string response, bool option)
    {
        // timeout - time that server wait "keep-alive" request. 
        string ss_timeout = StringParser.GetFieldValue(response, "timeout", new char[] { '=' }, new char[0]);
        if (string.IsNullOrEmpty(ss_timeout))
        {
            // Without a 'timeout=' value in the reply, the keep-alive period falls back to 15
            // seconds.
            TimeoutSeconds = 15;
        }
        else
        {
            TimeoutSeconds = int.Parse(ss_timeout);
        }

        // Session: 579345091343108476; timeout=15
        SessionId = StringParser.GetFieldValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        // SessionId is read after 'Session:' up to ';' or a line end, so in 'Session:
        // 579345091343108476; timeout=15' the timeout part stays out.
        if (string.IsNullOrEmpty(SessionId))
        {
            return (false);
        }

        // extract the ports
        AudioInterleavedStart = StringParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        // TCP replies carry 'interleaved=0-1', while UDP replies carry 'client_port=5000-5001'
        // instead, hence the fallback. The start is read between '=' and '-', and the end between
        // '-' and ';' or a line end, giving 0 and 1, or 5000 and 5001.
        if (string.IsNullOrEmpty(AudioInterleavedStart))
        {
            AudioInterleavedStart = StringParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(AudioInterleavedStart))
            {
                return (false);
            }
        }

        // interleaved_end/client_port_end
        AudioInterleavedEnd = StringParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(AudioInterleavedEnd))
        {
            AudioInterleavedEnd = StringParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(AudioInterleavedEnd))
            {
                return (false);
            }
        }

        // These run even when interleaved values were found. For
        // 'client_port=5000-5001;server_port=6970-6971' they set 5000, 5001, 6970 and 6971.
        string value = StringParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(value))
        {
            ClientRtpPort = int.Parse(value);
        }
        value = StringParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(value))
        {
            ClientRtcpPort = int.Parse(value);
        }
        value = StringParser.GetFieldValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(value))
        {
            ServerRtpPort = int.Parse(value);
        }
        value = StringParser.GetFieldValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(value))
        {
            ServerRtcpPort = int.Parse(value);
        }

        return (true);
    }

    /// <summary>
    /// Same lookups as the video setup parse, but the channel pair goes into
    /// VideoInterleavedStart/End and the ports into the Audio-prefixed members. No session or
    /// timeout is read here.
    /// </summary>
    public override bool ParseAudioSetupResponse(string response, bool option)
    {
        // extract the ports
        VideoInterleavedStart = StringParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(VideoInterleavedStart))
        {
            VideoInterleavedStart = StringParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(VideoInterleavedStart))
            {
                return (false);
            }
        }

        // interleaved_end/client_port_end
        VideoInterleavedEnd = StringParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(VideoInterleavedEnd))
        {
            VideoInterleavedEnd = StringParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(VideoInterleavedEnd))
            {
                return (false);
            }
        }

        string value = StringParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(value))
        {
            AudioClientRtpPort = int.Parse(value);
        }
        value = StringParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(value))
        {
            AudioClientRtcpPort = int.Parse(value);
        }
        value = StringParser.GetFieldValue(response, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(value))
        {
            AudioServerRtpPort = int.Parse(value);
        }
        value = StringParser.GetFieldValue(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(value))
        {
            AudioServerRtcpPort = int.Parse(value);
        }

        return (true);
    }

    /// <summary>
    /// Reads only the channel pair, with the same interleaved-then-client_port fallback; no
    /// metadata port numbers are stored, and false comes back when either end is missing.
    /// </summary>
    public override bool ParseMetadataSetupResponse(string response, bool option)
    {
        // extract the ports
        MetadataInterleavedStart = StringParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(MetadataInterleavedStart))
        {
            MetadataInterleavedStart = StringParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(MetadataInterleavedStart))
            {
                return (false);
            }
        }

        // interleaved_end/client_port_end
        MetadataInterleavedEnd = StringParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(MetadataInterleavedEnd))
        {
            MetadataInterleavedEnd = StringParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(MetadataInterleavedEnd))
            {
                return (false);
            }
        }

        return (true);
    }

}
