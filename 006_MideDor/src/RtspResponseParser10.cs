/*
 * Parses the text of RTSP DESCRIBE and SETUP replies into the session fields inherited from
 * RtspSessionState4, returning false when a required value is absent and leaving any fields
 * already assigned as they are. ParseDescribeResponse walks the SDP body forward in one working
 * buffer: it cuts it at the video media line, later at an audio line and then at the next "m="
 * line, so each later lookup only sees text after the previous cut. From those sections it fills
 * payload types, track ids, control URLs, the H.264 parameter sets with frame start bytes
 * prepended, an audio decoder config blob and the Capabilities flags, then derives StreamType from
 * the flags. The three SETUP parsers each read one start/end pair of interleaved channels or
 * client ports into their own fields.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using Gardalor.Config;
using System.Text;
using MideDor.DevCon.Acumen.Basic.RTP.Core;
using System.Linq;
using Basic.Deprecated;

public class RtspResponseParser10 : RtspSessionState4
{
    //h264/h265 vars
    public byte[] SpsBytes;
    /// <summary>
    /// Together with SpsBytes above, filled by ParseDescribeResponse as the H.264 frame start bytes
    /// followed by the decoded parameter set; when RequiresConfig is false the decoded part is
    /// empty, so each holds only the start bytes.
    /// </summary>
    public byte[] PpsBytes;


    //параметры sdp
    public override bool ParseDescribeResponse(string response, bool isRecorder)
    {
        // String.Clone returns the same instance; the local is needed only because buf is
        // reassigned below, while response itself stays untouched for the lookup that reads it
        // directly.
        string buf = (string)response.Clone();
        // Both CR and LF become '%', so a CRLF line end turns into "%%" and a single '%' end
        // character stops a value at the line break whatever the line ending.
        buf = buf.Replace("\r", "%");
        buf = buf.Replace("\n", "%");
        string s;
        //контрольный url
        string contentBase = StringFieldParser.GetFieldValue(buf, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
        // Content-Base is optional; when it is absent any earlier ContentBaseUrl is kept.
        if (!string.IsNullOrEmpty(contentBase))
        {
            ContentBaseUrl = contentBase;
        }

        //видео
        Regex regex = new Regex(@"m\s?=\s?video");
        Match match = regex.Match(buf);
        // From here buf holds only the text after the video media line, so the RTP/AVP, rtpmap,
        // track, control and sprop lookups below find the first match in or after the video
        // section, not a session-level one.
        buf = StringFieldParser.GetFieldValue(buf, match.Value, new char[] { ' ' }, new char[] { });
        //id объекта
        VideoRtpProfile = StringFieldParser.GetFieldValue(response, "0", new char[] { ' ' }, new char[] { ' ' });

        //если это устройство, то идентификация осуществляется по этой строке
        if (!isRecorder)
        {
            // For devices the payload type is the number after "RTP/AVP " on the media line, e.g.
            // "m=video 0 RTP/AVP 96" gives 96; a missing value fails the whole parse.
            s = StringFieldParser.GetFieldValue(buf, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(s))
            {
                VideoPayloadType = Int32.Parse(s);
            }
            else
            {
                return false;
            }
        }
        //если это регистратор
        else
        {
            // Recorders read the number after "rtpmap:" instead, ending at a space or 'H', e.g.
            // "a=rtpmap:96 H264/90000" gives 96; an empty or non-numeric value makes Int32.Parse
            // throw instead of returning false.
            VideoPayloadType = Int32.Parse(StringFieldParser.GetFieldValue(buf, "rtpmap", new char[] { ':' }, new char[] { ' ', 'H' }));
        }
        //для ip устройств доступ к трэку 1 отсутствует
        //в связи с этим, команда SETUP выполняется с этим параметром
        //Установка идентификатора видео трэка
        if (UseTrackIds)
        {
            // The id is rebuilt as "track" plus the text after the first "track", cut at a line
            // break or '?', so "trackID=1" comes back as "trackID=1".
            VideoTrackId = "track" + StringFieldParser.GetFieldValue(buf, "trac", new char[] { 'k' }, new char[] { '%', '?' });
        }
        //контрольный адрес видеопотока
        VideoControlUrl = StringFieldParser.GetFieldValue(buf, "control", new char[] { ':' }, new char[] { '%' });
        // Only a value containing "rtsp" is kept; a relative control such as "trackID=1" leaves
        // VideoControlUrl empty.
        VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";

        //параметры потока
        string SPropParameterSetsH264 = "";
        string SPropParameterSetsH264Sps = "";
        string SPropParameterSetsH264Pps = "";
        // The value stops at a line break, '?', space or ';', so fmtp parameters after
        // sprop-parameter-sets are not included.
        SPropParameterSetsH264 = StringFieldParser.GetFieldValue(buf, "sprop-parameter-sets", new char[] { '=' }, new char[] { '%', '?', ' ', ';' });
        if (RequiresConfig)
        {
            // Expects "sps,pps" in base64; a value with no comma makes the parse fail.
            if (SPropParameterSetsH264.IndexOf(",") < 0)
            {
                return false;
            }
            // Splits at the first comma: for "AAAA,BBBB" the comma index is 4, so the SPS part is
            // Substring(0, 4) = "AAAA" and the PPS part is Substring(5, 9 - 4 - 1) = "BBBB"; text
            // after a second comma stays in the PPS part.
            SPropParameterSetsH264Sps = SPropParameterSetsH264.Substring(0, SPropParameterSetsH264.IndexOf(","));
            SPropParameterSetsH264Pps = SPropParameterSetsH264.Substring(SPropParameterSetsH264.IndexOf(",") + 1, SPropParameterSetsH264.Length - SPropParameterSetsH264.IndexOf(",") - 1);
        }
        // When RequiresConfig is false both parameter strings stay empty and
        // Convert.FromBase64String("") yields an empty array, so only the start bytes are stored;
        // malformed base64 throws FormatException.
        byte[] buffer = FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264);
        SpsBytes = (from j in ByteArrayJoiner.Concat2(buffer, Convert.FromBase64String(SPropParameterSetsH264Sps)) select j).ToArray();
        PpsBytes = (from j in ByteArrayJoiner.Concat2(buffer, Convert.FromBase64String(SPropParameterSetsH264Pps)) select j).ToArray();


        // Reset runs before the optional audio and metadata branches, so a branch that is skipped
        // leaves its HasAudio or HasMetadata flag as Reset set it, and the StreamType choice at
        // the end reads those flags.
        Capabilities.Reset();

        //аудио
        if (RequestedStreamType == RtspStreamType.AudioOnly ||
            RequestedStreamType == RtspStreamType.VideoAndAudio ||
            RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            //поиск медиа-блока
            regex = new Regex(@"m\s?=\s?audio");
            match = regex.Match(buf);
            // The audio search runs on buf already cut after the video line, so an audio section
            // placed before the video section is not found; afterwards buf starts after the audio
            // line.
            buf = StringFieldParser.GetFieldValue(buf, match.Value, new char[] { ' ' }, new char[] { });

            //тип шифрования
            s = StringFieldParser.GetFieldValue(buf, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(s))
            {
                AudioPayloadType = Int32.Parse(s);

                //Установка идентификатора аудио трэка
                if (UseTrackIds)
                {
                    AudioTrackId = "track" + StringFieldParser.GetFieldValue(buf, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                }
                //контрольный адрес  аудиопотока
                AudioControlUrl = StringFieldParser.GetFieldValue(buf, "control", new char[] { ':' }, new char[] { '%' });
                AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";

                //Полная информация для декодера
                var lCaseeBuf = buf.ToLower();
                // The codec name is the rtpmap text between the space and the first '/', e.g.
                // "a=rtpmap:97 mpeg4-generic/16000/1" gives "mpeg4-generic".
                string audioFormat = StringFieldParser.GetFieldValue(lCaseeBuf, "rtpmap", new char[] { ' ' }, new char[] { '/' }); //ищем тип кодека

                var stream = new MemoryStream();
                var binaryWriter = new BinaryWriter(stream);
                string fullName = string.Empty;
                // Checks run in order and by substring: "mpeg", then "726", then "amr"; anything
                // else, including an empty codec name, falls back to ADPCM.
                if (audioFormat.Contains("mpeg"))
                {
                    fullName = EncodingFormats.MPEG4GenericAudio.ToString();
                    string mode = StringFieldParser.GetFieldValue(lCaseeBuf, "mode", new char[] { ';' }, new char[] { '%' });  //ищем настройки кодека (добавляем вручную)

                    // The blob is a 4-byte little-endian Int32 with the name's character count,
                    // the UTF-8 name, and for MPEG4 the mode text or for G726 the bitrate text
                    // with no length prefix, so a reader takes the extra text as everything after
                    // the name.
                    binaryWriter.Write(fullName.Length);
                    binaryWriter.Write(Encoding.UTF8.GetBytes(fullName));
                    binaryWriter.Write(Encoding.UTF8.GetBytes(mode));
                }
                else if (audioFormat.Contains("726"))
                {
                    fullName = EncodingFormats.G726.ToString();
                    // The bitrate is the text between "726-" and the next '/', e.g. "g726-32/8000"
                    // gives "32".
                    string bitrate = StringFieldParser.GetFieldValue(lCaseeBuf, "726", new char[] { '-' }, new char[] { '/' }); //ищем битрейт кодека (добавляем вручную)

                    binaryWriter.Write(fullName.Length);
                    binaryWriter.Write(Encoding.UTF8.GetBytes(fullName));
                    binaryWriter.Write(Encoding.UTF8.GetBytes(bitrate));
                }
                else if (audioFormat.Contains("amr"))
                {
                    fullName = EncodingFormats.AMR.ToString();

                    binaryWriter.Write(fullName.Length);
                    binaryWriter.Write(Encoding.UTF8.GetBytes(fullName));
                }
                else
                {
                    fullName = EncodingFormats.ADPCM.ToString();

                    binaryWriter.Write(fullName.Length);
                    binaryWriter.Write(Encoding.UTF8.GetBytes(fullName));
                }

                // The array is sized from the stream after all writes and read from position 0, so
                // it holds exactly the written blob.
                AudioDecoderConfig = new byte[stream.Length];
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(AudioDecoderConfig, 0, (int)stream.Length);

                binaryWriter.Close();
                stream.Close();

                //для ip устройств доступ к трэку 2 отсутствует
                //в связи с этим, команда SETUP выполняется с этим параметром
                Capabilities.HasAudio = true;
            }
            else
            {
                // A missing audio payload type only logs and clears HasAudio; the method still
                // returns true and StreamType below drops audio.
                Capabilities.HasAudio = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
            
        }

        //метаданные
        if (RequestedStreamType == RtspStreamType.MetadataOnly ||
            RequestedStreamType == RtspStreamType.VideoAndMetadata ||
            RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            //в данном случае принимается, что id метаданных 1 (т.к. метаданные всегда находятся после аудио)
            //поэтому, можно сделать копию всего буфера, удалить начало до медиа с аудио, а далее - как всегда
            //как правило, этот метод используется при инициализации потоков, когда входное буфер содержит всю необходимую информацию

            //поиск медиа-блока
            Regex audioRegex = new Regex(@"m\s?=\s?audio");
            Match audioMatch = audioRegex.Match(buf);
            // Metadata is taken to be the media section that follows an audio one: buf is cut at
            // an audio line and then at the next "m=", and the lookups below read from there.
            buf = StringFieldParser.GetFieldValue(buf, audioMatch.Value, new char[] { ' ' }, new char[] { });
            buf = StringFieldParser.GetFieldValue(buf, "m=", new char[] { ' ' }, new char[] { });

            //тип шифрования
            s = StringFieldParser.GetFieldValue(buf, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(s))
            {
                MetadataPayloadType = Int32.Parse(s);

                //Установка идентификатора трэка метаданных
                if (UseTrackIds)
                {
                    // Built the same way as the video and audio track ids, from the first "track"
                    // text after the cut.
                    MetadataTrackId = "track" + StringFieldParser.GetFieldValue(buf, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                }
                //контрольный адрес  метаданных
                MetadataControlUrl = StringFieldParser.GetFieldValue(buf, "control", new char[] { ':' }, new char[] { '%' });
                MetadataControlUrl = MetadataControlUrl.Contains("rtsp") ? MetadataControlUrl : "";

                Capabilities.HasMetadata = true;
            }
            else
            {
                Capabilities.HasMetadata = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }

        //только видео
        if (RequestedStreamType == RtspStreamType.VideoOnly)
        {
            // A video-only request clears both flags whatever Reset left, so StreamType becomes
            // VideoOnly.
            Capabilities.HasAudio = false;
            Capabilities.HasMetadata = false;
        }

        // Video is counted as present in every outcome; only audio and metadata vary. Example:
        // VideoAndAudio requested and an audio payload type found gives HasAudio true and, with
        // HasMetadata false, StreamType VideoAndAudio.
        if (Capabilities.HasMetadata && Capabilities.HasAudio)
        {
            StreamType = RtspStreamType.VideoaAndAudioAndMetadata;
        }
        else if (Capabilities.HasMetadata && !Capabilities.HasAudio)
        {
            StreamType = RtspStreamType.VideoAndMetadata;
        }
        else if (!Capabilities.HasMetadata && Capabilities.HasAudio)
        {
            StreamType = RtspStreamType.VideoAndAudio;
        }
        else if (!Capabilities.HasMetadata && !Capabilities.HasAudio)
        {
            StreamType = RtspStreamType.VideoOnly;
        }
        return true;
    }

    //информация SETUP
    public override bool ParseSetupResponse(string response, bool isRecorder)
    {
        string s;
        // An absent timeout parameter defaults TimeoutSeconds to 15; a present but non-numeric one
        // makes Int32.Parse throw.
        s = StringFieldParser.GetFieldValue(response, "timeout", new char[] { '=' }, new char[] { });
        //таймаут сессии
        if (string.IsNullOrEmpty(s))
        {
            TimeoutSeconds = 15;
        }
        else
        {
            TimeoutSeconds = Int32.Parse(s);
        }
        //идентификатор сессии
        SessionId = StringFieldParser.GetFieldValue(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(SessionId))
        {
            return false;
        }
        //интерливинг
        SetupInterleavedStart = StringFieldParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (SetupInterleavedStart == String.Empty)
        {
            //по UPD
            SetupInterleavedStart = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (SetupInterleavedStart == String.Empty)
            {
                return false;
            }
        }
        SetupInterleavedEnd = StringFieldParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (SetupInterleavedEnd == String.Empty)
        {
            //по UPD
            SetupInterleavedEnd = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (SetupInterleavedEnd == String.Empty)
            {
                return false;
            }
        }
        return true;
    }

    //информация SETUP
    public override bool ParseAltSetupResponse(string response, bool isRecorder)
    {
        // Uses the same interleaved-then-client_port rules as ParseSetupResponse but reads no
        // timeout or session id, storing the pair only in the AltSetup fields.
        AltSetupInterleavedStart = StringFieldParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(AltSetupInterleavedStart))
        {
            //по UPD
            AltSetupInterleavedStart = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(AltSetupInterleavedStart))
            {
                return false;
            }
        }
        AltSetupInterleavedEnd = StringFieldParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(AltSetupInterleavedEnd))
        {
            //по UPD
            AltSetupInterleavedEnd = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(AltSetupInterleavedEnd))
            {
                return false;
            }
        }
        return true;
    }

    //информация SETUP
    public override bool ParseMetaSetupResponse(string response, bool isRecorder)
    {
        // Same channel-pair rules again, with results going only to the MetaSetup fields, so the
        // three SETUP results never overwrite each other.
        MetaSetupInterleavedStart = StringFieldParser.GetFieldValue(response, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(MetaSetupInterleavedStart))
        {
            //по UPD
            MetaSetupInterleavedStart = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(MetaSetupInterleavedStart))
            {
                return false;
            }
        }
        MetaSetupInterleavedEnd = StringFieldParser.GetFieldValue(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(MetaSetupInterleavedEnd))
        {
            //по UPD
            MetaSetupInterleavedEnd = StringFieldParser.GetFieldValue(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(MetaSetupInterleavedEnd))
            {
                return false;
            }
        }
        return true;
    }
}
