/*
 * Parses the text of RTSP replies. CheckCredentials walks an SDP description: it reads the video
 * media line's payload type, control URL and optional hex config, then the audio and metadata
 * sections selected by PrimaryStreamType. It records which sections succeeded in Context flags,
 * and those flags then choose SecondaryStreamType. SendRequest, ReadResponse and Reconnect each
 * read a SETUP reply's Transport values into different members, taking the interleaved pair first
 * and client_port second. All text extraction goes through HandlerString.GetFieldValue, and a
 * method returns false once a value it requires comes back empty.
 */
using System;
using Basic.Deprecated;
using MideDor.DevCon.GallaDor.Basic.RTP.Core;

public class SdpMediaParser : UnderstandAnswerFormatSDP
{
    /// <summary>
    /// Decoded bytes of the SDP "config" value; assigned only when UseSecureChannel is set and a
    /// config value was found, otherwise left as before.
    /// </summary>
    public byte[] ConfigData;
    #region override

    /// <summary>
    /// проверка параметров
    /// </summary>
    /// <param name="SDP">ответное SDP</param>
    public override bool CheckCredentials(string SDP, bool AudioAbsence)
    {
        #region optimize

        // Works on a separate variable so the narrowing steps below never touch the caller's SDP
        // argument.
        string sdp_ = (string)SDP.Clone();

        //заменим переносы строки на исскуственные, для единообразия парсинга, обработки
        sdp_ = sdp_.Replace("\r", "%");
        // Each CR and each LF becomes its own '%', so "a\r\nb" turns into "a%%b"; the '%' end
        // delimiters below therefore stop at any line end, whatever the line-break style.
        sdp_ = sdp_.Replace("\n", "%");

        #endregion

        string portb = null;

        #region content-base

        // Content-Base is optional; ServerVersion changes only when a non-empty value is found, so
        // an SDP without it keeps the previous value.
        string base_control =
            HandlerString.GetFieldValue(sdp_, "Content-Base", new char[]{':', ' '},
                                        new[] {'%'}).Trim(); //content-base
        if (!string.IsNullOrEmpty(base_control))
        {
            ServerVersion = base_control;
        }

        #endregion

        #region video

        // The pattern allows one optional whitespace character on each side of '=', so both
        // "m=video" and "m = video" match.
        var regexVideo = new System.Text.RegularExpressions.Regex(@"m\s?=\s?video");
        System.Text.RegularExpressions.Match matchLine = regexVideo.Match(sdp_);
        // From here on sdp_ holds what GetFieldValue returns after the matched video media line,
        // so the lookups below read video attributes before any later section.
        sdp_ = HandlerString.GetFieldValue(sdp_, matchLine.Value, new char[] {' '}, new char[] { });

        // Uses the key "0" inside the narrowed video text; the result is stored as it comes back,
        // with no emptiness check.
        ServerName = HandlerString.GetFieldValue(sdp_, "0", new char[] {' '}, new[] {' '});

        // The payload number after "RTP/AVP" is the one required video value: an empty result
        // makes the whole check fail, and a non-numeric one throws from int.Parse.
        portb = HandlerString.GetFieldValue(sdp_, "RTP/AVP", new char[] {' '}, new[] {'%', '?', ' '});
        if (!string.IsNullOrEmpty(portb))
            VideoPayloadType = int.Parse(portb);
        else
            return false;

        #region только в случае поключения к MACROSCOP

        // Builds StreamPath from the "trac…k" value. A bare "track" means nothing followed the
        // key, so the code falls back to a "videoID=" form.
        if (IsMacroscopStreams)
        {
            StreamPath = "track" +
                         HandlerString.GetFieldValue(sdp_, "trac", new char[] {'k'},
                                                     new[] {'%', '?'});
            if (StreamPath == "track")
            {
                StreamPath = "videoID=" +
                             HandlerString.GetFieldValue(sdp_, "videoID", new char[] {'='},
                                                         new[] {'%', '?'});
            }
        }

        #endregion

        ApiVersion = HandlerString.GetFieldValue(sdp_, "control", new char[] {':'}, new[] {'%'});
        // Keeps the control value only when it contains "rtsp"; a relative control such as
        // "trackID=1" becomes an empty string.
        ApiVersion = ApiVersion.Contains("rtsp") ? ApiVersion : "";

        #region параметры кодирования

        if (UseSecureChannel)
        {
            // The config value ends at the first ';', '%', '.', ',', space or tab, so a hex string
            // in an fmtp line stops at the next parameter or line end.
            string str_config = HandlerString.GetFieldValue(sdp_, "config", new char[] {'='},
                                                            new char[] {';', '%', '.', ',', ' ', '\t'});

            if (str_config == string.Empty)
                return false;

            // Upper-casing lets the switch below handle lowercase hex digits with only the 'A'–'F'
            // cases.
            str_config = str_config.ToUpper();
            var complete_str = new byte[str_config.Length];
            // Turns each hex character into its 4-bit value; any other character hits no case and
            // stays 0 in the zero-filled array.
            for (int i = 0; i < str_config.Length; i++)
            {
                switch (str_config.Substring(i, 1))
                {
                    case "0":
                        complete_str[i] = 0;
                        break;
                    case "1":
                        complete_str[i] = 1;
                        break;
                    case "2":
                        complete_str[i] = 2;
                        break;
                    case "3":
                        complete_str[i] = 3;
                        break;
                    case "4":
                        complete_str[i] = 4;
                        break;
                    case "5":
                        complete_str[i] = 5;
                        break;
                    case "6":
                        complete_str[i] = 6;
                        break;
                    case "7":
                        complete_str[i] = 7;
                        break;
                    case "8":
                        complete_str[i] = 8;
                        break;
                    case "9":
                        complete_str[i] = 9;
                        break;
                    case "A":
                        complete_str[i] = 10;
                        break;
                    case "B":
                        complete_str[i] = 11;
                        break;
                    case "C":
                        complete_str[i] = 12;
                        break;
                    case "D":
                        complete_str[i] = 13;
                        break;
                    case "E":
                        complete_str[i] = 14;
                        break;
                    case "F":
                        complete_str[i] = 15;
                        break;
                }
            }
            // The output is at least 29 bytes and is zero-padded past the decoded data. For "1A2B"
            // the loop yields 26 and 43, and bytes 2–28 stay 0. With an odd digit count the last
            // digit is dropped, because the length is halved with integer division.
            var vc = new byte[Math.Max(29, complete_str.Length/2)];
            for (int i = 0;
                 i < Math.Min(complete_str.Length/2, vc.Length);
                 i++)
            {
                // The even-index nibble is the high half: 1 and 10 give 1*16+10 = 26.
                vc[i] = (byte) (complete_str[i*2]*16 + complete_str[i*2 + 1]);
            }
            ConfigData = vc;
        }
        #endregion

        #endregion

        #region audio

        // Clears the per-section flags before this parse sets them. Video counts as present only
        // because every early return above has already been passed.
        Context.Reset();
        Context.isOkVideo_ = true;

        // Audio is parsed only for stream types that include audio; for other types the audio flag
        // keeps the value Context.Reset left.
        if (PrimaryStreamType == NetworkStreamType.AudioOnly ||
            PrimaryStreamType == NetworkStreamType.VideoAndAudio ||
            PrimaryStreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            regexVideo = new System.Text.RegularExpressions.Regex(@"m\s?=\s?audio");
            matchLine = regexVideo.Match(sdp_);
            // An empty match means the SDP has no audio media line, and that is logged as an error
            // rather than failing the method.
            if (!string.IsNullOrEmpty(matchLine.Value))
            {
                // Narrows sdp_ again, so the audio lookups and the metadata section below start
                // from the audio media line.
                sdp_ = HandlerString.GetFieldValue(sdp_, matchLine.Value, new char[] {' '},
                                                   new char[] {});

                string porta = HandlerString.GetFieldValue(sdp_, "RTP/AVP", new char[] {' '},
                                                           new[] {'%', '?', ' '});
                if (!string.IsNullOrEmpty(porta))
                {
                    // A non-numeric audio payload number throws here instead of taking the
                    // missing-audio path.
                    AudioPayloadType = int.Parse(porta);

                    #region tracking audio

                    // Same "track"/ID fallback as for video, with "audioID=" and the result stored
                    // in StreamUrl.
                    if (IsMacroscopStreams)
                    {
                        StreamUrl = "track" +
                                    HandlerString.GetFieldValue(sdp_, "trac", new char[] {'k'},
                                                                new[] {'%', '?'});
                        if (StreamUrl == "track")
                        {
                            StreamUrl = "audioID=" +
                                        HandlerString.GetFieldValue(sdp_, "audioID",
                                                                    new char[] {'='},
                                                                    new[] {'%', '?'});
                        }
                    }

                    #endregion

                    ProxyAddress = HandlerString.GetFieldValue(sdp_, "control", new char[] {':'},
                                                               new[] {'%'});
                    // As for video, a control value without "rtsp" is stored as an empty string.
                    ProxyAddress = ProxyAddress.Contains("rtsp") ? ProxyAddress : "";

                    //тип аудиоданных
                    #region optimize

                    var sdp1 = sdp_.ToLower();

                    #endregion

                    // Reads the codec name from the lowercased text, up to the '/' before the
                    // clock rate. The checks below use Contains, so the first matching branch
                    // wins, in the order mpeg, 726, amr, g7231, pcma, pcmu.
                    var type_codec = HandlerString.GetFieldValue(sdp1, "rtpmap", new[] {' '}, new[] {'/'});
                    // RawPayload is laid out as BinaryWriter's 4-byte little-endian int holding
                    // the codec id's character count, then the id's UTF-8 bytes. Only the mpeg and
                    // 726 branches then add an unprefixed UTF-8 tail.
                    var stream = new System.IO.MemoryStream();
                    var bw = new System.IO.BinaryWriter(stream);
                    var id_vdecoder = string.Empty;
                    if (type_codec.Contains("mpeg"))
                    {
                        id_vdecoder = EncodingFormats.MPA.ToString();
                        // Takes the text after "mode" up to the line end. For "mode=AAC-hbr" the
                        // appended bytes would start at the '='.
                        var mode =
                            HandlerString.GetFieldValue(sdp1, "mode", new[] {';'}, new[] {'%'});
                        bw.Write(id_vdecoder.Length);
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(id_vdecoder));
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(mode));
                    }
                    else if (type_codec.Contains("726"))
                    {
                        id_vdecoder = EncodingFormats.ADPCM.ToString();
                        // For a codec name like "g726-32" this takes the part after '-' up to '/',
                        // so "32" is appended after the id.
                        var rate =
                            HandlerString.GetFieldValue(sdp1, "726", new char[] {'-'},
                                                        new[] {'/'});
                        bw.Write(id_vdecoder.Length);
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(id_vdecoder));
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(rate));
                    }
                    else if (type_codec.Contains("amr"))
                    {
                        id_vdecoder = EncodingFormats.ADPCM_2.ToString();

                        bw.Write(id_vdecoder.Length);
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(id_vdecoder));
                    }
                    else if (type_codec.Contains("g7231"))
                    {
                        id_vdecoder = EncodingFormats.ADPCM_1.ToString();

                        bw.Write(id_vdecoder.Length);
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(id_vdecoder));
                    }
                    else if (type_codec.Contains("pcma"))
                    {
                        id_vdecoder = EncodingFormats.G711.ToString();

                        bw.Write(id_vdecoder.Length);
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(id_vdecoder));
                    }
                    else if (type_codec.Contains("pcmu"))
                    {
                        id_vdecoder = EncodingFormats.G711_1.ToString();

                        bw.Write(id_vdecoder.Length);
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(id_vdecoder));
                    }
                    else
                    {
                        // Unknown codecs still produce a payload, with the Undefined id, and audio
                        // is still marked OK below.
                        Logger.Log("Macroscop не поддерживает тип кодека " + type_codec);

                        id_vdecoder = EncodingFormats.Undefined.ToString();
                        bw.Write(id_vdecoder.Length);
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(id_vdecoder));
                    }

                    // The stream is rewound to its start before the copy, because writing left the
                    // position at the end.
                    RawPayload = new byte[(int) stream.Length];
                    stream.Seek(0, System.IO.SeekOrigin.Begin);
                    stream.Read(RawPayload, 0, (int) stream.Length);
                    bw.Close();
                    stream.Close();

                    Context.isOkAudio_ = true;
                }
                else
                {
                    Context.isOkAudio_ = false;
                    Logger.LogError(
                        "В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }
            else
            {
                Context.isOkAudio_ = false;
                Logger.LogError(
                    "В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }

        #endregion

        #region metadata

        // Metadata is handled only for stream types that include it. This section narrows sdp_
        // further from its current position: it matches the audio regex, then asks for the text
        // after "m=".
        if (PrimaryStreamType == NetworkStreamType.MetadataOnly ||
            PrimaryStreamType == NetworkStreamType.VideoAndMetadata ||
            PrimaryStreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            regexVideo = new System.Text.RegularExpressions.Regex(@"m\s?=\s?audio");
            matchLine = regexVideo.Match(sdp_);
            sdp_ = HandlerString.GetFieldValue(sdp_, matchLine.Value, new char[] {' '}, new char[] {});
            sdp_ = HandlerString.GetFieldValue(sdp_, "m=", new char[] {' '}, new char[] {});

            //порт
            string portd2 = HandlerString.GetFieldValue(sdp_, "RTP/AVP", new char[] {' '},
                                                        new[] {'%', '?', ' '});
            if (!string.IsNullOrEmpty(portd2))
            {
                // Like the audio payload, a non-numeric value throws here rather than clearing the
                // metadata flag.
                PortNumberMetadata = int.Parse(portd2);

                #region tracking metadata

                if (IsMacroscopStreams)
                {
                    // Unlike video and audio, there is no fallback to an ID form here; an empty
                    // result leaves SessionToken as just "track".
                    SessionToken = "track" +
                                   HandlerString.GetFieldValue(sdp_, "trac", new char[] {'k'},
                                                               new[] {'%', '?'});
                }

                #endregion

                ProxyUser = HandlerString.GetFieldValue(sdp_, "control", new char[] {':'},
                                                        new[] {'%'});
                // The same "rtsp" filter as the other control values, stored in ProxyUser.
                ProxyUser = ProxyUser.Contains("rtsp") ? ProxyUser : "";

                Context.isOkMetadata_ = true;
            }
            else
            {
                Context.isOkMetadata_ = false;
                Logger.LogError(
                    "В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }

        #endregion

        #region NetworkStreamType update

        // VideoOnly overrides whatever the audio and metadata flags hold, so SecondaryStreamType
        // below can only become VideoOnly.
        if (PrimaryStreamType == NetworkStreamType.VideoOnly)
        {
            Context.isOkAudio_ = false;
            Context.isOkMetadata_ = false;
        }

        // Maps the three flags to a stream type. For example, video and metadata OK with audio
        // missing gives VideoAndMetadata. A combination not listed, such as all three false,
        // leaves SecondaryStreamType unchanged.
        if (Context.isOkVideo_ && Context.isOkAudio_ && Context.isOkMetadata_)
        {
            SecondaryStreamType = NetworkStreamType.VideoaAndAudioAndMetadata;
        }
        else if (Context.isOkVideo_ && Context.isOkAudio_ && !Context.isOkMetadata_)
        {
            SecondaryStreamType = NetworkStreamType.VideoAndAudio;
        }
        else if (Context.isOkVideo_ && !Context.isOkAudio_ && Context.isOkMetadata_)
        {
            SecondaryStreamType = NetworkStreamType.VideoAndMetadata;
        }
        else if (Context.isOkVideo_ && !Context.isOkAudio_ && !Context.isOkMetadata_)
        {
            SecondaryStreamType = NetworkStreamType.VideoOnly;
        }
        else if (!Context.isOkVideo_ && !Context.isOkAudio_ && Context.isOkMetadata_)
        {
            SecondaryStreamType = NetworkStreamType.MetadataOnly;
        }
        else if (!Context.isOkVideo_ && Context.isOkAudio_ && !Context.isOkMetadata_)
        {
            SecondaryStreamType = NetworkStreamType.AudioOnly;
        }

        #endregion

        // Missing audio or metadata does not fail the check; only the video payload and, when
        // enabled, the config value can return false.
        return true;
    }

    /// <summary>
    /// проверка параметров
    /// </summary>
    /// <param name="SETUP">ответное SETUP</param>
    public override bool SendRequest(string SETUP, bool AudioAbsence)
    {
        // Session: 595639502
        // Transport: RTP/AVP/TCP;unicast;interleaved=0-1;ssrc=5625B39D

        //Session: 7578994802071544249;timeout=60
        //Transport: RTP/AVP/TCP;unicast;interleaved=0-1;ssrc=000020CD

        //Session: 8160909320742393126;timeout=120
        //Transport: RTP/AVP;unicast;client_port=10078-10079;server_port=6970-6971

        string timeout = HandlerString.GetFieldValue(SETUP, "timeout", new[] {'='}, new char[] {});
        // Without a timeout parameter ChannelIndex defaults to 15. With ";timeout=60" it becomes
        // 60, since an empty end-delimiter set takes the rest of the text.
        ChannelIndex = string.IsNullOrEmpty(timeout) ? 15 : int.Parse(timeout);

        // The Session value ends at ';' or a line break, which drops a trailing ";timeout=…". A
        // reply without a Session value fails.
        CameraModel = HandlerString.GetFieldValue(SETUP, "Session", new[] {':'}, new[] {';', '\n', '\r'});
        if (string.IsNullOrEmpty(CameraModel))
            return false;

        #region TCP

        // Host and UserName take the two numbers of a range, from "interleaved" first and
        // "client_port" second. "interleaved=0-1" gives "0" and "1". A reply that has neither key
        // returns false.
        Host = HandlerString.GetFieldValue(SETUP, "interleaved", new char[] {'='},
                                           new char[] {'-'});
        if (string.IsNullOrEmpty(Host))
        {
            Host = HandlerString.GetFieldValue(SETUP, "client_port", new[] {'='},
                                               new char[] {'-'});
            if (string.IsNullOrEmpty(Host))
                return false;
        }

        // Reads the part after '-' up to ';' or a line end, so "interleaved=0-1;ssrc=…" yields
        // "1".
        UserName = HandlerString.GetFieldValue(SETUP, "interleaved", new[] {'-'},
                                               new[] {';', '\n', '\r'});
        if (string.IsNullOrEmpty(UserName))
        {
            UserName = HandlerString.GetFieldValue(SETUP, "client_port", new[] {'-'},
                                                   new[] {';', '\n', '\r'});
            if (string.IsNullOrEmpty(UserName))
                return false;
        }

        #endregion

        #region UDP

        // The UDP ports are optional and do not affect the result. "client_port=10078-10079" sets
        // the first field to 10078 and ReadTimeout to 10079.
        string udp1 = HandlerString.GetFieldValue(SETUP, "client_port", new[] {'='}, new char[] {'-'});
        if (!string.IsNullOrEmpty(udp1))
            transport_Interleaved_video_UDP_RTP = int.Parse(udp1);
        udp1 = HandlerString.GetFieldValue(SETUP, "client_port", new[] {'-'},
                                           new[] {';', '\n', '\r'});
        if (!string.IsNullOrEmpty(udp1))
            ReadTimeout = int.Parse(udp1);

        // "server_port=6970-6971" sets FrameWidth to 6970 and FrameHeight to 6971; a missing
        // server_port leaves both unchanged.
        string udp2 = HandlerString.GetFieldValue(SETUP, "server_port", new[] {'='}, new char[] {'-'});
        if (!string.IsNullOrEmpty(udp2))
            FrameWidth = int.Parse(udp2);
        udp2 = HandlerString.GetFieldValue(SETUP, "server_port", new[] {'-'},
                                           new[] {';', '\n', '\r'});
        if (!string.IsNullOrEmpty(udp2))
            FrameHeight = int.Parse(udp2);

        #endregion

        return true;
    }

    /// <summary>
    /// проверка параметров
    /// </summary>
    /// <param name="SETUP">ответное SETUP</param>
    public override bool ReadResponse(string SETUP, bool AudioAbsence)
    {
        // Same interleaved/client_port lookup as SendRequest, stored in Cookie and Nonce; either
        // one missing returns false before the port fields are touched.
        Cookie = HandlerString.GetFieldValue(SETUP, "interleaved", new char[] {'='},
                                             new char[] {'-'});
        if (string.IsNullOrEmpty(Cookie))
        {
            Cookie = HandlerString.GetFieldValue(SETUP, "client_port", new[] {'='},
                                                 new char[] {'-'});
            if (string.IsNullOrEmpty(Cookie))
                return false;
        }

        Nonce = HandlerString.GetFieldValue(SETUP, "interleaved",
                                            new[] {'-'},
                                            new[] {';', '\n', '\r'});
        if (string.IsNullOrEmpty(Nonce))
        {
            Nonce = HandlerString.GetFieldValue(SETUP, "client_port",
                                                new[] {'-'},
                                                new[] {';', '\n', '\r'});
            if (string.IsNullOrEmpty(Nonce))
                return false;
        }

        // The optional port numbers go into Bitrate and FrameRate (client_port) and GopLength and
        // ChannelCount (server_port). Each is set only when its part is present and numeric; a
        // non-numeric part throws from int.Parse.
        string udp = HandlerString.GetFieldValue(SETUP, "client_port", new[] {'='}, new char[] {'-'});
        if (!string.IsNullOrEmpty(udp))
            Bitrate = int.Parse(udp);
        udp = HandlerString.GetFieldValue(SETUP, "client_port", new[] {'-'},
                                          new[] {';', '\n', '\r'});
        if (!string.IsNullOrEmpty(udp))
            FrameRate = int.Parse(udp);
        udp = HandlerString.GetFieldValue(SETUP, "server_port", new[] {'='}, new char[] {'-'});
        if (!string.IsNullOrEmpty(udp))
            GopLength = int.Parse(udp);
        udp = HandlerString.GetFieldValue(SETUP, "server_port", new[] {'-'},
                                          new[] {';', '\n', '\r'});
        if (!string.IsNullOrEmpty(udp))
            ChannelCount = int.Parse(udp);

        return true;
    }

    /// <summary>
    /// проверка параметров
    /// </summary>
    /// <param name="SETUP">ответное SETUP</param>
    public override bool Reconnect(string SETUP, bool AudioAbsence)
    {
        // Only the channel pair is read here, into Realm and Vendor, with the same order of keys.
        // No port fields are parsed, so the result depends only on finding both parts.
        Realm = HandlerString.GetFieldValue(SETUP, "interleaved", new char[] {'='},
                                            new char[] {'-'});
        if (string.IsNullOrEmpty(Realm))
        {
            Realm = HandlerString.GetFieldValue(SETUP, "client_port", new[] {'='},
                                                new char[] {'-'});
            if (string.IsNullOrEmpty(Realm))
                return false;
        }

        Vendor = HandlerString.GetFieldValue(SETUP, "interleaved",
                                             new[] {'-'},
                                             new[] {';', '\n', '\r'});
        if (string.IsNullOrEmpty(Vendor))
        {
            Vendor = HandlerString.GetFieldValue(SETUP, "client_port",
                                                 new[] {'-'},
                                                 new[] {';', '\n', '\r'});
            if (string.IsNullOrEmpty(Vendor))
                return false;
        }

        return true;
    }

    #endregion
}
