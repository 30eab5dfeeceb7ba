/*
 * Parses RTSP responses for an H.264 stream: ParseSdp reads the DESCRIBE body, and the other three
 * methods read the Transport and Session headers of a SETUP reply. ParseSdp works on one local
 * copy of the message and cuts it down in steps, first to the video media section, then to the
 * audio section, then to the section after it. Because of this the video, audio and metadata
 * lookups must run in that order, and each one finds only the attributes left in its piece. Every
 * value is pulled out with Global.GetFieldValue, using a key plus a start and an end delimiter
 * set, and is written to inherited properties. ParseSdp finishes by setting ResolvedStreamType
 * from the HasAudio and HasMetadata flags it set on MediaChannels.
 */
using System;
using System.Linq;
using Novus;
using System.Text.RegularExpressions;
using System.IO;
using Basic.Deprecated;
using Gardalor.Config;
using MideDor.DevCon.Novus.Basic.RTP.Core;
using NewLibrary;

namespace MideDor.DevCon.Novus.Basic.RTP.Core
{
    /// <summary>
    /// Session Description Protocol
    /// SDP — текстовый протокол, применяющийся для описания существующих или работающих сессий 
    /// мультимедиа в рамках аутентификации, согласия и настроек. Широко применяется в системах группового взаимодействия.
    /// </summary>
    public class RtspActualSdpPacket : RtspParserBase2
    {
        /// <summary>
        /// Built by ParseSdp as the H.264 Annex B start code followed by the Base64-decoded SPS
        /// from sprop-parameter-sets; PpsBytes has the same layout for the PPS.
        /// </summary>
        public byte[] SpsBytes;
        public byte[] PpsBytes;

        /// <summary>
        /// Разбор SDP
        /// </summary>
        /// <param name="message">Сообщение SDP</param>
        /// <returns>Результат разбора</returns>
        override public bool ParseSdp(string message, bool isDevoColor)
        {
            // Заменяем \n и \r на % чтобы блок каждого параметра находился на отдельных линиях 
            // для лучшего поиска соответсвующих параметров.
            string packetLocal = (string)message.Clone();
            // After these two replacements '%' marks every line end, and a CRLF pair becomes "%%".
            // The '%' end delimiter in the lookups below depends on this.
            packetLocal = packetLocal.Replace("\r", "%");
            packetLocal = packetLocal.Replace("\n", "%");

            // Определяем URL для RTP-Control
            // Если у нас таки есть в запросе и в ответе base, то он приоритетнее
            string locBaseURI = Global.GetFieldValue(packetLocal, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
            // An empty or missing Content-Base header leaves the ContentBase value that was
            // already set.
            if (!string.IsNullOrEmpty(locBaseURI)) ContentBase = locBaseURI;


            // Тег m: Определяет полезный тип данных. Содержит параметры media name (имя потока данных), transport address (адрес идент. порта),  media type (тип видео потока данных), media format for transport (формат: RTP, RTSP).
            Regex r = new Regex(@"m\s?=\s?video");
            // The pattern allows optional whitespace around '=', so both "m=video" and "m = video"
            // match.
            Match m = r.Match(packetLocal);

            // Narrows packetLocal to the text from the video media line onward, so the lookups
            // below find the video section's attributes before those of any later section.
            packetLocal = Global.GetFieldValue(packetLocal, m.Value, new char[] { ' ' }, new char[] { });
            // This lookup runs on the trimmed video section, so it matches the first "0 " from
            // the video section onward.
            VideoFormatText = Global.GetFieldValue(packetLocal, "0", new char[] { ' ' }, new char[] { ' ' });

            // Normal path: the payload type is the number after "RTP/AVP" on the m-line, e.g.
            // "m=video 0 RTP/AVP 96" gives 96. An empty result makes the method return false
            // before any other field is set.
            if (isDevoColor == false)
            {
                string payloadType = Global.GetFieldValue(packetLocal, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(payloadType)) VideoPayloadType = int.Parse(payloadType);
                else return false;
            }
            else
            {
                // isDevoColor path: the payload type is read from the rtpmap attribute between ':'
                // and ' ' or 'H', e.g. "a=rtpmap:96 H264/90000" gives 96. int.Parse throws on a
                // non-numeric result, so this path throws instead of returning false.
                VideoPayloadType = int.Parse(Global.GetFieldValue(packetLocal, "rtpmap", new char[] { ':' }, new char[] { ' ', 'H' }));
            }


            // The value is built from the text that follows "trac" and a 'k', so
            // "a=control:trackID=1" gives "trackID=1". If nothing is found, the result is just
            // "track", and the videoID= form is tried in its place.
            if (UseTrackIds)
            {
                // Для видео.
                VideoTrackControl = "track" + Global.GetFieldValue(packetLocal, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                if (VideoTrackControl == "track")
                {
                    VideoTrackControl = "videoID=" + Global.GetFieldValue(packetLocal, "videoID", new char[] { '=' }, new char[] { '%', '?' });
                }
            }
            VideoControlUrl = Global.GetFieldValue(packetLocal, "control", new char[] { ':' }, new char[] { '%' });
            // Only an absolute control value containing "rtsp" is kept; a relative value such as
            // "trackID=1" is cleared to an empty string.
            VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";

            // Заголовок SPS и PPS

            // Результат разбора SDP
            string spsPps = "";
            string sps = "";
            string pps = "";

            // Разбор параметров SPS и PPS
            spsPps = Global.GetFieldValue(packetLocal, "sprop-parameter-sets", new char[] { '=' },
                new char[] { '%', '?', ' ', ';' });

            byte[] run;
            // Если точно установлено в настройках
            if (ParseConfigHex)
            {
                // sprop-parameter-sets holds Base64 SPS and PPS separated by a comma, e.g.
                // "Z0IAH5Wo,aM48gA==" gives sps "Z0IAH5Wo" and pps "aM48gA==".
                string[] temp = spsPps.Split(',');

                // Split always returns at least one element, so temp[0] exists even for an empty
                // string; with no comma, pps stays empty.
                if (temp.Length < 2)
                {
                    sps = temp[0];
                }
                else
                {
                    sps = temp[0];
                    pps = temp[1];
                }
            }

            // Заголовок SPS и PPS
            run = FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264AnnexB);
            // This runs even when ParseConfigHex is false; in that case sps and pps are still the
            // empty strings set above.
            this.SpsBytes = Enumerable.ToArray(ByteArrayJoiner.Concat2(run, Base64.Decode(sps)));
            this.PpsBytes = Enumerable.ToArray(ByteArrayJoiner.Concat2(run, Base64.Decode(pps)));

            MediaChannels.Clear();

            // Audio is parsed only when the requested stream type includes audio. Otherwise
            // HasAudio is not set in this block.
            if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio
                || RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
            {
                // Для аудио.
                r = new Regex(@"m\s?=\s?audio");
                m = r.Match(packetLocal);
                if (!string.IsNullOrEmpty(m.Value))
                {
                    // Narrows packetLocal again, to the audio section onward. The metadata block
                    // below then works on this shorter text.
                    packetLocal = Global.GetFieldValue(packetLocal, m.Value, new char[] { ' ' }, new char[] { });

                    string audioPayloadType = Global.GetFieldValue(packetLocal, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

                    if (!string.IsNullOrEmpty(audioPayloadType))
                    {
                        AudioPayloadType = int.Parse(audioPayloadType);
                        if (UseTrackIds)
                        {
                            AudioTrackControl = "track" + Global.GetFieldValue(packetLocal, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                            if (AudioTrackControl == "track")
                            {
                                AudioTrackControl = "audioID=" + Global.GetFieldValue(packetLocal, "audioID", new char[] { '=' }, new char[] { '%', '?' });
                            }

                        }
                        AudioControlUrl = Global.GetFieldValue(packetLocal, "control", new char[] { ':' }, new char[] { '%' });
                        AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";

                        // Разбор информации о звуке
                        string localPacket = packetLocal.ToLower();

                        // Resolve Audio Parameters
                        // for G.711
                        // a=rtpmap:0 PCMU/8000/1
                        // Parse a=rtpmap:0 PCMU/8000/1
                        // Parse sampling rate (eg: 8000)
                        // for G.726
                        // a=rtpmap:111 G726-32/8000/1
                        // a=rtpmap:111 G726-24/8000/1
                        string patt = "rtpmap";
                        // This is the part of the lowercased rtpmap line between ' ' and '/', e.g.
                        // "pcmu" or "g726-32". The codec is then chosen by substring: "mpeg"
                        // selects Mpeg4, "726" selects G726, "amr" selects Amr, and anything else
                        // falls back to Pcmu.
                        string sampleRate = Global.GetFieldValue(localPacket, patt, new char[] { ' ' }, new char[] { '/' });
                        // Parse fmtp
                        // for MPEG-4 Audio
                        // a=fmtp:110 streamtype=5; profile-level-id=15; mode=AAC-hbr; config=1110; SizeLength=13; IndexLength=3; IndexDeltaLength=3;
                        // for AMR-NB
                        // a=fmtp:125 octet-align=1;
                        // a=fmtp:125 octet-align=0;
                        MemoryStream mw = new MemoryStream();
                        // AudioCodecConfig layout: a 4-byte little-endian Int32 from
                        // BinaryWriter.Write(int), then the UTF-8 codec name. Mpeg4 and G726 add
                        // one more UTF-8 value with no length prefix, and Amr and Pcmu add
                        // nothing.
                        BinaryWriter bw = new BinaryWriter(mw);

                        string encodingMethod = string.Empty;
                        if (sampleRate.Contains("mpeg"))
                        {
                            encodingMethod = EncodingFormats.Mpeg4.ToString();
                            // The extra value is the text after "mode" up to the next ';', taken
                            // from the lowercased fmtp line.
                            string config = Global.GetFieldValue(localPacket, "mode", new char[] { ';' }, new char[] { '%' });

                            bw.Write(encodingMethod.Length);
                            bw.Write(System.Text.Encoding.UTF8.GetBytes(encodingMethod));
                            bw.Write(System.Text.Encoding.UTF8.GetBytes(config));
                        }
                        else if (sampleRate.Contains("726"))
                        {
                            encodingMethod = EncodingFormats.G726.ToString();

                            // звук
                            string rate = Global.GetFieldValue(localPacket, "726", new char[] { '-' }, new char[] { '/' });

                            bw.Write(encodingMethod.Length);
                            bw.Write(System.Text.Encoding.UTF8.GetBytes(encodingMethod));
                            bw.Write(System.Text.Encoding.UTF8.GetBytes(rate));
                        }
                        else if (sampleRate.Contains("amr"))
                        {
                            encodingMethod = EncodingFormats.Amr.ToString();

                            bw.Write(encodingMethod.Length);
                            bw.Write(System.Text.Encoding.UTF8.GetBytes(encodingMethod));
                        }
                        else
                        {
                            encodingMethod = EncodingFormats.Pcmu.ToString();

                            bw.Write(encodingMethod.Length);
                            bw.Write(System.Text.Encoding.UTF8.GetBytes(encodingMethod));
                        }

                        AudioCodecConfig = new byte[mw.Length];

                        // The writer leaves the stream position at the end, so it must be moved
                        // back to 0 before the bytes are copied into AudioCodecConfig.
                        mw.Seek(0, System.IO.SeekOrigin.Begin);
                        mw.Read(AudioCodecConfig, 0, (int)mw.Length);
                        bw.Close();
                        mw.Close();

                        // HasAudio becomes true only when an audio m-line with an RTP/AVP payload
                        // type was found. Both kinds of failure set it to false and log the same
                        // error.
                        MediaChannels.HasAudio = true;

                    }
                    else
                    {
                        MediaChannels.HasAudio = false;
                        Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                    }
                }
                else
                {
                    MediaChannels.HasAudio = false;
                    Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }




            // Metadata is parsed only when the requested type includes metadata. It works on
            // whatever packetLocal the earlier steps left.
            if (RequestedStreamType == RtspStreamType.MetadataOnly || RequestedStreamType == RtspStreamType.VideoAndMetadata
                || RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
            {
                // Для метаданных.
                r = new Regex(@"m\s?=\s?audio");
                m = r.Match(packetLocal);

                // Удаляем часть с видео
                packetLocal = Global.GetFieldValue(packetLocal, m.Value, new char[] { ' ' }, new char[] { });

                // Обрезаем метку, в результате получаем метаданные
                packetLocal = Global.GetFieldValue(packetLocal, "m=", new char[] { ' ' }, new char[] { });

                // The metadata payload type comes from the RTP/AVP number on that m-line. Its
                // absence sets HasMetadata to false and logs an error, but does not fail the
                // parse.
                string metaPort = Global.GetFieldValue(packetLocal, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

                if (!string.IsNullOrEmpty(metaPort))
                {
                    MetadataPayloadType = int.Parse(metaPort);
                    if (UseTrackIds)
                        MetadataTrackControl = "track" + Global.GetFieldValue(packetLocal, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                    MetadataControlUrl = Global.GetFieldValue(packetLocal, "control", new char[] { ':' }, new char[] { '%' });
                    MetadataControlUrl = MetadataControlUrl.Contains("rtsp") ? MetadataControlUrl : "";

                    MediaChannels.HasMetadata = true;
                }
                else
                {
                    MediaChannels.HasMetadata = false;
                    Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
                }
            }



            // For VideoOnly neither optional block runs, so both flags are cleared here.
            if (RequestedStreamType == RtspStreamType.VideoOnly)
            {
                MediaChannels.HasAudio = false;
                MediaChannels.HasMetadata = false;
            }

            // The four branches cover every true/false combination of the two flags.
            // ResolvedStreamType is therefore always some video-based type and never AudioOnly or
            // MetadataOnly.
            if (MediaChannels.HasMetadata == true && MediaChannels.HasAudio == true)
            {
                ResolvedStreamType = RtspStreamType.VideoaAndAudioAndMetadata;
            }
            else if (MediaChannels.HasMetadata == true && MediaChannels.HasAudio == false)
            {
                ResolvedStreamType = RtspStreamType.VideoAndMetadata;
            }
            else if (MediaChannels.HasMetadata == false && MediaChannels.HasAudio == true)
            {
                ResolvedStreamType = RtspStreamType.VideoAndAudio;
            }
            else if (MediaChannels.HasMetadata == false && MediaChannels.HasAudio == false)
            {
                ResolvedStreamType = RtspStreamType.VideoOnly;
            }

            return true;

        }

        /// <summary>
        /// РАЗБОР SETUP
        /// </summary>
        /// <param name="message">сообщение SETUP</param>
        /// <returns></returns>
        public override bool ParseSessionTransport(string message, bool isDevoColor)
        {
            // Reads the value after "timeout=" up to ';' or the end of the line, e.g. "timeout=60"
            // gives 60.
            string timeOutStr = Global.GetFieldValue(message, "timeout", new char[] { '=' }, new char[] { ';', '\n', '\r' });

            // With no timeout parameter the session timeout defaults to 15 seconds. A non-numeric
            // value makes int.Parse throw.
            if (string.IsNullOrEmpty(timeOutStr))
            {
                SessionTimeoutSeconds = 15;
            }
            else
            {
                SessionTimeoutSeconds = int.Parse(timeOutStr);
            }

            // A missing Session header makes the method return false. SessionTimeoutSeconds has
            // already been set by then.
            SessionId = Global.GetFieldValue(message, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(SessionId)) return false;

            // Разбор альтернативного протокола (UDP, TCP).
            InterleavedRtpChannel = Global.GetFieldValue(message, "interleaved", new char[] { '=' }, new char[] { '-' });

            // Interleaved channels are tried first: "interleaved=0-1" gives RTP "0" here and RTCP
            // "1" below, read between '-' and ';' or the line end. If not found, the client_port
            // pair, e.g. "client_port=5000-5001", is used in its place.
            if (InterleavedRtpChannel == string.Empty)
            {
                InterleavedRtpChannel = Global.GetFieldValue(message, "client_port", new char[] { '=' }, new char[] { '-' });
                // Обратная совместимость
                if (InterleavedRtpChannel == string.Empty)
                {
                    return false; // Порт не был найден, пакет SETUP повреждён.
                }

            }

            // The RTCP value is looked up on its own, so a reply whose RTP number came from
            // interleaved can still get its RTCP number from client_port. Either value missing
            // makes the method return false.
            InterleavedRtcpChannel = Global.GetFieldValue(message, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (InterleavedRtcpChannel == string.Empty)
            {
                InterleavedRtcpChannel = Global.GetFieldValue(message, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
                // Обратная совместимость
                if (InterleavedRtcpChannel == string.Empty)
                {
                    return false; // Порт не был найден, пакет SETUP повреждён.
                }

            }

            return true;

        }

        /// <summary>
        /// Извлекает интерлив-порты для аудио 
        /// </summary>
        /// <param name="message">Ответ от сервера на SETUP</param>
        /// <returns></returns>
        public override bool ParseTransportPorts(string message, bool isDevoColor)
        {
            // Разбор альтернативного протокола (UDP, TCP).
            ParsedInterleavedRtpChannel = Global.GetFieldValue(message, "interleaved", new char[] { '=' }, new char[] { '-' });

            // Same interleaved-then-client_port extraction as ParseSessionTransport, but it reads
            // only the channel pair and stores it in the Parsed properties. Session and timeout
            // are not touched.
            if (string.IsNullOrEmpty(ParsedInterleavedRtpChannel))
            {
                ParsedInterleavedRtpChannel = Global.GetFieldValue(message, "client_port", new char[] { '=' }, new char[] { '-' });
                // Обратная совместимость
                if (string.IsNullOrEmpty(ParsedInterleavedRtpChannel))
                {
                    return false; // Порт не был найден, пакет SETUP повреждён.
                }

            }

            // The RTCP number is the text after '-' up to ';' or the line end. An empty result for
            // either number returns false, and a value already set for the RTP channel is kept.
            ParsedInterleavedRtcpChannel = Global.GetFieldValue(message, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(ParsedInterleavedRtcpChannel))
            {
                ParsedInterleavedRtcpChannel = Global.GetFieldValue(message, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
                // Обратная совместимость
                if (string.IsNullOrEmpty(ParsedInterleavedRtcpChannel))
                {
                    return false; // Порт не был найден, пакет SETUP повреждён.
                }
            }

            return true;
        }

        public override bool ParseChannelIds(string message, bool isDevoColor)
        {
            // Разбор альтернативного протокола (UDP, TCP).
            ChannelRtpId = Global.GetFieldValue(message, "interleaved", new char[] { '=' }, new char[] { '-' });

            // ChannelRtpId and ChannelRtcpId receive the same pair of values as the other two
            // transport methods, taken from the same keys in the same order.
            if (string.IsNullOrEmpty(ChannelRtpId))
            {
                ChannelRtpId = Global.GetFieldValue(message, "client_port", new char[] { '=' }, new char[] { '-' });
                // Обратная совместимость
                if (string.IsNullOrEmpty(ChannelRtpId))
                {
                    return false; // Порт не был найден, пакет SETUP повреждён.
                }

            }

            // As above, the RTCP id falls back to client_port on its own, and the method returns
            // true only when both ids are non-empty.
            ChannelRtcpId = Global.GetFieldValue(message, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(ChannelRtcpId))
            {
                ChannelRtcpId = Global.GetFieldValue(message, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
                // Обратная совместимость
                if (string.IsNullOrEmpty(ChannelRtcpId))
                {
                    return false; // Порт не был найден, пакет SETUP повреждён.
                }

            }

            return true;
        }
    }
}
