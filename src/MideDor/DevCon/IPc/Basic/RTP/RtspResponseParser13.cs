/*
 * Parses RTSP response text into the public fields inherited from RtspParserBase4. ParseSdp reads
 * the session description. It narrows one working string section by section: video first, then
 * audio and metadata when RequestedStreamType asks for them. From this it sets payload types,
 * track and control URLs, ConfigBytes, CodecHeader, the StreamState flags and ResultStreamType.
 * ParseSetupResponse, ParseTransportPorts and ValidateTransport read Session, timeout and
 * transport channel or port values from SETUP replies into the primary, second and third field
 * sets. RequestedStreamType must be set before ParseSdp runs, since it decides which sections are
 * read.
 */
using System;
using System.Linq;
using System.Text;
using Basic.Deprecated;
using Basic.Deprecated.Logging;
using System.IO;
using MideDor.DevCon.IPc.Basic.RTP.Core;

namespace MideDor.DevCon.IPc.Basic.RTP
{
    /// <summary>
    /// Each TextParser.GetFieldValue call here passes a key, the characters that open its value and
    /// the characters that end it; an empty end set is used to take the rest of the text.
    /// </summary>
    public class RtspResponseParser13 : MideDor.DevCon.IPc.Basic.RTP.RtspParserBase4
    {
        /// <summary>
        /// Filled by ParseSdp from the hex "config" value, two hex digits per byte.
        /// </summary>
        public byte[] ConfigBytes = null;

        /// <summary>
        /// Returns false when the video m-line has no payload type, or when config parsing is on
        /// and no config value is found. A missing audio or metadata section only clears its flag
        /// and logs an error. int.Parse throws if a payload type is not numeric.
        /// </summary>
        public override bool ParseSdp(string b, bool c)
        {
            // переменные для хранения форматов потоков
            string videoFormat;
            string audioFormat;
            string metadataFormat;
            // Works on a copy with CR and LF replaced by '%', so '%' can serve as the single
            // end-of-line stop character in later lookups. A CRLF pair becomes "%%".
            string s = (string)b.Clone();
            s = s.Replace('\r', '%');
            s = s.Replace('\n', '%');

            //=Содержит информацию о значении управляющей ссылки (см. rfc 2326). 
            //позволяет установить "базовую" ссылку (общую для всех медиапитоков). 
            string contentBase = TextParser.GetFieldValue(s, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
            // An empty or absent Content-Base leaves any earlier ContentBase value in place.
            if (!string.IsNullOrEmpty(contentBase))
                ContentBase = contentBase;

            // переходим к информации о видеотреках
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("m\\s?=\\s?video");
            // Accepts "m=video" with at most one whitespace character on each side of '=', since
            // "\s?" matches zero or one.
            System.Text.RegularExpressions.Match match = regex.Match(s);

            // удаляем в строке все символы m=video, для приведения к виду "1234 RTP/AVP 96...", дабы не "мешали" 
            s = TextParser.GetFieldValue(s, match.Value, new char[] { ' ' }, new char[] { });

            // выставляем порт для видео
            StaticPayloadType = TextParser.GetFieldValue(s, "0", new char[] { ' ' }, new char[] { ' ' });

            // получаем формат видеосообщения (RTP/AVP/AVP/AVPF или др.)
            videoFormat = TextParser.GetFieldValue(s, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

            // проверяем, есть ли что то важное в этой переменной
            if (!string.IsNullOrEmpty(videoFormat))
            {
                // For a line such as "m=video 0 RTP/AVP 96", the text after "RTP/AVP " up to a
                // space or '%' is "96".
                VideoPayloadType = int.Parse(videoFormat);
            }
            else return false;

            // The URL is rebuilt with a "track" prefix because the lookup key "trac" and its
            // opening 'k' are cut off. For "trackID=1%" the value after 'k' is "ID=1", which gives
            // "trackID=1".
            if (ExtractTrackNames)
            {
                VideoTrackUrl = "track" + TextParser.GetFieldValue(s, "trac", new char[] { 'k' }, new char[] { '%', '?' });
            }

            /// если нужно, то сграббим URL трэка
            VideoControlUrl = TextParser.GetFieldValue(s, "control", new char[] { ':' }, new char[] { '%' });
            // Only an absolute rtsp URL is kept; any other control value becomes an empty string.
            VideoControlUrl = (VideoControlUrl.Contains("rtsp")) ? VideoControlUrl : "";

            // получаем строку с конфигурацией
            if (ConfigParsingEnabled)
            {
                // The hex string ends at the first ';', '%', '.', ',', space or tab.
                string config = TextParser.GetFieldValue(s, "config", new char[] { '=' }, new char[] { ';', '%', '.', ',', ' ', '\t' });
                // With config parsing on, a missing config value fails the whole parse before any
                // audio or metadata is read.
                if (config == String.Empty) return false;
                // Upper-casing lets lowercase hex letters match the cases below.
                config = config.ToUpper();
                // Each character becomes one 4-bit value. A character that is not hex matches no
                // case and stays 0.
                byte[] digits = new byte[config.Length];
                for (int i = 0; i < config.Length; i++)
                {
                    switch (config.Substring(i, 1))
                    {
                        case "0": digits[i] = 0x0; break;
                        case "1": digits[i] = 0x1; break;
                        case "2": digits[i] = 0x2; break;
                        case "3": digits[i] = 0x3; break;
                        case "4": digits[i] = 0x4; break;
                        case "5": digits[i] = 0x5; break;
                        case "6": digits[i] = 0x6; break;
                        case "7": digits[i] = 0x7; break;
                        case "8": digits[i] = 0x8; break;
                        case "9": digits[i] = 0x9; break;
                        case "A": digits[i] = 0xA; break;
                        case "B": digits[i] = 0xB; break;
                        case "C": digits[i] = 0xC; break;
                        case "D": digits[i] = 0xD; break;
                        case "E": digits[i] = 0xE; break;
                        case "F": digits[i] = 0xF; break;

                    }
                }
                // The array is at least 29 bytes long, with unused bytes left zero. An odd digit
                // count drops the last digit. For example, "1490" gives digits 1,4,9,0, so bytes
                // 0x14 and 0x90 followed by 27 zeros.
                byte[] bytes = new byte[Math.Max(29, digits.Length / 2)];
                // Each byte is high digit * 16 + low digit. The Min bound keeps the index inside
                // both arrays.
                for (int i = 0; i < Math.Min(digits.Length / 2, bytes.Length); i++) bytes[i] = (byte)(digits[i * 2] * 16 + digits[i * 2 + 1]);
                ConfigBytes = bytes;
            }

            // параметры видеопотока получены (как мне кажется, еще не все, но мне и этого достаточно), завершаем дело
            StreamState.Reset();

            // Получена информация о видеопотоке. Теперь - при условии того, что выбран соответствующий режим - профиль
            // выясняем параметры "основного" аудиопотока
            if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio
                || RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
            {
                // удаляем видеопоток из строки
                regex = new System.Text.RegularExpressions.Regex("m\\s?=\\s?audio");
                // The search runs on the text already trimmed past the video m-line, so only an
                // audio section that comes after the video section is found.
                match = regex.Match(s);
                s = TextParser.GetFieldValue(s, match.Value, new char[] { ' ' }, new char[] { });

                // получаем формат аудиопотока (RTP/AVP/AVP/AVPF или др.)
                audioFormat = TextParser.GetFieldValue(s, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

                // проверяем, есть ли что то важное в этой переменной
                if (!string.IsNullOrEmpty(audioFormat))
                {
                    // Audio track and control URLs are taken only when a payload type was found,
                    // using the same rules as for video.
                    AudioPayloadType = int.Parse(audioFormat);
                    if (ExtractTrackNames)
                    {
                        AudioTrackUrl = "track" + TextParser.GetFieldValue(s, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                    }
                    AudioControlUrl = TextParser.GetFieldValue(s, "control", new char[] { ':' }, new char[] { '%' });
                    AudioControlUrl = (AudioControlUrl.Contains("rtsp")) ? AudioControlUrl : "";

                    // A lowercase copy lets codec names in any case match the lowercase keys
                    // below.
                    string lowerText = s.ToLower();

                    // выделяем информацию о потоке (ищем rtpmap, информация идет после него)
                    string rtpmap = TextParser.GetFieldValue(lowerText, "rtpmap", new char[] { ' ' }, new char[] { '/' });
                    // CodecHeader layout: a 4-byte little-endian length written by BinaryWriter,
                    // then the UTF-8 bytes of the enum name, then, for some codecs, parameter text
                    // with no length prefix. The length is the name's character count, which
                    // equals its byte count for these ASCII enum names.
                    MemoryStream ms = new MemoryStream();
                    BinaryWriter bwTemp = new BinaryWriter(ms);
                    string strTemp = string.Empty;
                    // параметры движка декодирования AAC (РАБОТАЕТ!)
                    if (rtpmap.Contains("mpeg"))
                    {
                        // Checked first, so an rtpmap containing "mpeg" is treated as MPEG-4
                        // generic audio even if it also contains "726" or "amr". The text after
                        // "mode" up to '%' is appended.
                        strTemp = EncodingFormats.MPEG4GenericAudio.ToString();
                        string mode = TextParser.GetFieldValue(lowerText, "mode", new char[] { ';' }, new char[] { '%' });
                        bwTemp.Write(strTemp.Length);
                        bwTemp.Write(Encoding.UTF8.GetBytes(strTemp));
                        // параметры движка декодирования AAC (РАБОТАЕТ!)
                        bwTemp.Write(Encoding.UTF8.GetBytes(mode));
                    }
                    else if (rtpmap.Contains("726"))
                    {
                        strTemp = EncodingFormats.G726.ToString();
                        // The bitrate is the text between "726-" and '/', so "g726-32/8000" gives
                        // "32".
                        string bitrate = TextParser.GetFieldValue(lowerText, "726", new char[] { '-' }, new char[] { '/' });
                        bwTemp.Write(strTemp.Length);
                        bwTemp.Write(Encoding.UTF8.GetBytes(strTemp));
                        bwTemp.Write(Encoding.UTF8.GetBytes(bitrate));
                    }
                    else if (rtpmap.Contains("amr"))
                    {
                        // AMR carries no parameter text after its name.
                        strTemp = EncodingFormats.AMR.ToString();
                        bwTemp.Write(strTemp.Length);
                        bwTemp.Write(Encoding.UTF8.GetBytes(strTemp));
                    }
                    else
                    {
                        // Any other rtpmap value, including an empty one, is treated as PCM.
                        strTemp = EncodingFormats.PCM.ToString();
                        bwTemp.Write(strTemp.Length);
                        bwTemp.Write(Encoding.UTF8.GetBytes(strTemp));
                    }
                    // создаем массив для дальнейшего использования в качестве примитива
                    CodecHeader = new Byte[ms.Length];
                    // переводим (пишем) поток в массив byte
                    ms.Seek(0, SeekOrigin.Begin);
                    // Copies the whole stream into CodecHeader. This is done before the writer and
                    // stream are closed.
                    ms.Read(CodecHeader, 0, (int)ms.Length);
                    bwTemp.Close();
                    ms.Close();
                    // HasAudio is only set after CodecHeader has been built.
                    StreamState.HasAudio = true;
                }
                else
                {
                    // A missing audio payload type does not fail the parse; ResultStreamType
                    // simply drops audio below.
                    StreamState.HasAudio = false;
                    Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }
            // аудио закончилось, перейдем к выяснению информации о метадате
            if (RequestedStreamType == RtspStreamType.MetadataOnly || RequestedStreamType == RtspStreamType.VideoAndMetadata
                || RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
            {
                // Moves past an "m=audio" match and then to the next "m=", so metadata values are
                // read from the section that follows.
                regex = new System.Text.RegularExpressions.Regex("m\\s?=\\s?audio");
                match = regex.Match(s);
                // продолжаем вытаскивать параметры аудио-метадатапотока.
                s = TextParser.GetFieldValue(s, match.Value, new char[] { ' ' }, new char[] { });
                s = TextParser.GetFieldValue(s, "m=", new char[] { ' ' }, new char[] { });
                // получаем формат аудиометадатапотока (RTP/AVP/AVP/AVPF или др.)
                metadataFormat = TextParser.GetFieldValue(s, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
                // проверяем, есть ли что то важное в этой переменной
                if (!string.IsNullOrEmpty(metadataFormat))
                {
                    // HasReceived serves as the metadata-present flag in the ResultStreamType
                    // choice below.
                    MetadataPayloadType = int.Parse(metadataFormat);
                    if (ExtractTrackNames)
                    {
                        MetadataTrackUrl = "track" + TextParser.GetFieldValue(s, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                    }
                    MetadataControlUrl = TextParser.GetFieldValue(s, "control", new char[] { ':' }, new char[] { '%' });
                    MetadataControlUrl = (MetadataControlUrl.Contains("rtsp")) ? MetadataControlUrl : "";
                    StreamState.HasReceived = true;
                }
                else
                {
                    // A missing metadata section is logged, and the parse still returns true.
                    StreamState.HasReceived = false;
                    Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
                }
            }
            // In video-only mode both flags are cleared, whatever the earlier steps set.
            if (RequestedStreamType == RtspStreamType.VideoOnly)
            {
                StreamState.HasAudio = false;
                StreamState.HasReceived = false;
            }
            // The result always includes video, even for AudioOnly or MetadataOnly requests. For
            // example, if all three streams are requested but metadata is missing, the result is
            // VideoAndAudio.
            if (StreamState.HasReceived && StreamState.HasAudio)
            {
                ResultStreamType = RtspStreamType.VideoaAndAudioAndMetadata;
            }
            else if (StreamState.HasReceived && !StreamState.HasAudio)
            {
                ResultStreamType = RtspStreamType.VideoAndMetadata;

            }
            else if (!StreamState.HasReceived && StreamState.HasAudio)
            {
                ResultStreamType = RtspStreamType.VideoAndAudio;
            }
            else if (!StreamState.HasReceived && !StreamState.HasAudio)
            {
                ResultStreamType = RtspStreamType.VideoOnly;
            }

            return true;
        }

        /// <summary>
        /// Reads the first SETUP reply into TimeoutSeconds, SessionId, the interleaved channel pair
        /// and the primary port fields. Returns false when there is no Session value, or when
        /// neither interleaved nor client_port gives a start and an end channel.
        /// </summary>
        public override bool ParseSetupResponse(string b, bool c)
        {
          string strTemp = TextParser.GetFieldValue(b, "timeout", new char[] { '=' }, new char[] { });
          if (string.IsNullOrEmpty(strTemp))
          {
            // Without a "timeout=" value, the session timeout defaults to 15 seconds.
            TimeoutSeconds = 15;
          }
          else
          {
            // The value runs from '=' to the end of the text, because the end set is empty.
            TimeoutSeconds = int.Parse(strTemp);
          }

          // Session runs from ':' to the first ';' or line break, so a trailing ";timeout=..." is
          // excluded.
          SessionId = TextParser.GetFieldValue(b, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
          if (string.IsNullOrEmpty(SessionId)) return false;

          // Over TCP the interleaved pair is used, so "interleaved=0-1" gives start "0". When that
          // is absent, the client_port pair is used instead.
          InterleavedStartChannel = TextParser.GetFieldValue(b, "interleaved", new char[] { '=' }, new char[] { '-' });
          if (string.IsNullOrEmpty(InterleavedStartChannel))
          {
            InterleavedStartChannel = TextParser.GetFieldValue(b, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(InterleavedStartChannel)) return false;
          }
          // The end channel is the text after '-' up to ';' or a line break, so "interleaved=0-1"
          // gives "1".
          InterleavedEndChannel = TextParser.GetFieldValue(b, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
          if (string.IsNullOrEmpty(InterleavedEndChannel))
          {
            InterleavedEndChannel = TextParser.GetFieldValue(b, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(InterleavedEndChannel)) return false;

          }
          // The numeric ports are optional and stay 0 when absent. For example,
          // "client_port=5000-5001" gives RTP 5000 and RTCP 5001.
          strTemp = TextParser.GetFieldValue(b, "client_port", new char[] { '=' }, new char[] { '-' });
          if (!string.IsNullOrEmpty(strTemp))
          {
            PrimaryClientRtpPort = int.Parse(strTemp);
          }
          strTemp = TextParser.GetFieldValue(b, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
          if (!string.IsNullOrEmpty(strTemp))
          {
            PrimaryClientRtcpPort = int.Parse(strTemp);
          }

          // server_port is read the same way into the server RTP and RTCP fields.
          strTemp = TextParser.GetFieldValue(b, "server_port", new char[] { '=' }, new char[] { '-' });
          if (!string.IsNullOrEmpty(strTemp))
          {
            PrimaryServerRtpPort = int.Parse(strTemp);
          }
          strTemp = TextParser.GetFieldValue(b, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
          if (!string.IsNullOrEmpty(strTemp))
          {
            PrimaryServerRtcpPort = int.Parse(strTemp);
          }

          return true;
        }

        /// <summary>
        /// Same rules as ParseSetupResponse, applied to another SETUP reply and stored in the
        /// Second* channel fields and Secondary* port fields. It does not read Session or timeout.
        /// </summary>
        public override bool ParseTransportPorts(string b, bool c)
        {
          SecondInterleavedStart = TextParser.GetFieldValue(b, "interleaved", new char[] { '=' }, new char[] { '-' });
          if (string.IsNullOrEmpty(SecondInterleavedStart))
          {
            SecondInterleavedStart = TextParser.GetFieldValue(b, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(SecondInterleavedStart)) return false;
          }
          SecondInterleavedEnd = TextParser.GetFieldValue(b, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
          if (string.IsNullOrEmpty(SecondInterleavedEnd))
          {
            SecondInterleavedEnd = TextParser.GetFieldValue(b, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(SecondInterleavedEnd)) return false;
          }
          string strTemp = TextParser.GetFieldValue(b, "client_port", new char[] { '=' }, new char[] { '-' });
          if (!string.IsNullOrEmpty(strTemp))
          {
            SecondaryClientRtpPort = int.Parse(strTemp);
          }
          strTemp = TextParser.GetFieldValue(b, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
          if (!string.IsNullOrEmpty(strTemp))
          {
            SecondaryClientRtcpPort = int.Parse(strTemp);
          }

          strTemp = TextParser.GetFieldValue(b, "server_port", new char[] { '=' }, new char[] { '-' });
          if (!string.IsNullOrEmpty(strTemp))
          {
            SecondaryServerRtpPort = int.Parse(strTemp);
          }
          strTemp = TextParser.GetFieldValue(b, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
          if (!string.IsNullOrEmpty(strTemp))
          {
            SecondaryServerRtcpPort = int.Parse(strTemp);
          }

          return true;
        }
        /// <summary>
        /// Reads only the interleaved or client_port channel pair into the Third* fields, with no
        /// numeric ports. Returns false when neither source gives both a start and an end channel.
        /// </summary>
        public override bool ValidateTransport(string b, bool c)
        {
          
          ThirdInterleavedStart = TextParser.GetFieldValue(b, "interleaved", new char[] { '=' }, new char[] { '-' });
          if (string.IsNullOrEmpty(ThirdInterleavedStart))
          {
            ThirdInterleavedStart = TextParser.GetFieldValue(b, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(ThirdInterleavedStart)) return false;
          }
          ThirdInterleavedEnd = TextParser.GetFieldValue(b, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
          if (string.IsNullOrEmpty(ThirdInterleavedEnd))
          {
            ThirdInterleavedEnd = TextParser.GetFieldValue(b, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(ThirdInterleavedEnd)) return false;
          }
          return true;
        }
    }

}
