/*
 * Turns the text of RTSP answers into connection settings on the inherited RtspSessionState
 * fields. ParseSdp reads a DESCRIBE body: the Content-Base, the video media section with its
 * payload number, track and control URL, an optional hex decoder config and, when audio was
 * requested, the audio section, from which it builds a small codec description blob.
 * ParseSetupResponse and ParseTransport read SETUP answers, the first into the video session,
 * channel and port fields and the second into the separate audio ones. Each method returns false
 * when a required value is missing, and fields written before that point keep their new values.
 */
using System;
using System.Text;

namespace MideDor.DevCon.CNB.Basic.RTP.Core
{
    /// <summary>
    /// Класс описывающий реакции на DESCRIBE с SDP
    /// </summary>
    public class RtspResponseParser3 : RtspSessionState
    {
        /// <summary>
        /// Decoder configuration from the SDP "config=" value, decoded from hex; it is at least 29
        /// bytes long and padded with zeros when the hex text is shorter.
        /// </summary>
        public byte[] ConfigBytes;

        public override bool ParseSdp(string response, bool flag)
        {
            string sdp = (string)response.Clone();

            //Символы \r и \n заменяются на '%' для единообразного разбора
            sdp = sdp.Replace("\r", "%");
            sdp = sdp.Replace("\n", "%");

            string videoPayload;
            string audioPayload;

            #region Базовый адрес сервера
            // Content-Base comes from the headers before the SDP body; an empty result leaves any
            // earlier ContentBase in place, so HasContentBase is false only if none was ever
            // found.
            string contentBase = LegacyStringHelper.ExtractBetweenChars(
                sdp, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
            if (!string.IsNullOrEmpty(contentBase))
            {
                ContentBase = contentBase;
            }
            #endregion

            #region Потоки видео
            // The working text is then cut down to what follows the video m-line, so every later
            // search, including config and the audio section, only sees text after it; an audio
            // section placed before the video one is not found.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"m\s?=\s?video");
            System.Text.RegularExpressions.Match match = regex.Match(sdp);
            sdp = LegacyStringHelper.ExtractBetweenChars(sdp, match.Value, new char[] { ' ' }, new char[] { });
            VideoPayloadType = LegacyStringHelper.ExtractBetweenChars(
                sdp, "0", new char[] { ' ' }, new char[] { ' ' });    //Номер видео потока
            // The payload number ends at a space, a line end ('%') or '?'; for "m=video 0 RTP/AVP
            // 96" it is "96". int.Parse throws on non-numeric text instead of returning false.
            videoPayload = LegacyStringHelper.ExtractBetweenChars(
                sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });    //Тип полезной нагрузки видео потока
            if (!string.IsNullOrEmpty(videoPayload))
            {
                VideoPayloadNumber = int.Parse(videoPayload);
            }
            else
            {
                // Without a video payload number parsing stops here; ContentBase may already be
                // updated, but no video or audio fields are touched.
                return false;
            }
            if (UseTrackNames)
            {
                // The stored value always begins with the literal "track", followed by what is
                // extracted after the "trac" marker up to a line end or '?'.
                VideoTrackUrl = "track" + LegacyStringHelper.ExtractBetweenChars(
                    sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });    //Строка перевода камеры в PLAY для видео 
            }
            VideoControlUrl = LegacyStringHelper.ExtractBetweenChars(
                sdp, "control", new char[] { ':' }, new char[] { '%' }); //Строка перевода камеры в PLAY для видео
            // Only control values containing "rtsp" are kept; a relative one such as "trackID=1"
            // becomes empty, leaving the track name for the caller.
            VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";
            #endregion

            #region Данные для декодера видео, если есть
            // The flag is named for audio, but the "config=" search runs on the text after the
            // video m-line, so it finds the first config in the video or any later section; an
            // empty value makes the whole parse fail.
            if (HasAudioConfig)
            {
                string config = LegacyStringHelper.ExtractBetweenChars(sdp, "config", new char[] { '=' }, new char[] { ';', '%', '.', ',', ' ', '\t' });
                if (config == string.Empty)
                {
                    return false;
                }
                config = config.ToUpper();
                // Characters that are not hex digits match no case and stay 0.
                byte[] nibbles = new byte[config.Length];
                for (int i = 0; i < config.Length; i++)
                {
                    switch (config.Substring(i, 1))
                    {
                        case "0":
                            nibbles[i] = 0;
                            break;
                        case "1":
                            nibbles[i] = 1;
                            break;
                        case "2":
                            nibbles[i] = 2;
                            break;
                        case "3":
                            nibbles[i] = 3;
                            break;
                        case "4":
                            nibbles[i] = 4;
                            break;
                        case "5":
                            nibbles[i] = 5;
                            break;
                        case "6":
                            nibbles[i] = 6;
                            break;
                        case "7":
                            nibbles[i] = 7;
                            break;
                        case "8":
                            nibbles[i] = 8;
                            break;
                        case "9":
                            nibbles[i] = 9;
                            break;
                        case "A":
                            nibbles[i] = 10;
                            break;
                        case "B":
                            nibbles[i] = 11;
                            break;
                        case "C":
                            nibbles[i] = 12;
                            break;
                        case "D":
                            nibbles[i] = 13;
                            break;
                        case "E":
                            nibbles[i] = 14;
                            break;
                        case "F":
                            nibbles[i] = 15;
                            break;
                    }
                }

                // Two nibbles make one byte, high nibble first, and an odd last digit is dropped.
                // Example: "0142" gives 0x01, 0x42 and then 27 zero bytes, since the array is
                // never shorter than 29; 80 hex digits give 40 bytes.
                byte[] configBytes = new byte[Math.Max(29, nibbles.Length / 2)];
                for (int i = 0; i < Math.Min(nibbles.Length / 2, configBytes.Length); i++)
                {
                    configBytes[i] = (byte)(nibbles[i * 2] * 16 + nibbles[i * 2 + 1]);
                }
                ConfigBytes = configBytes;
            }
            #endregion

            #region Потоки аудио
            // Audio is only looked at when requested; otherwise the result is VideoOnly even if
            // the SDP carries audio.
            if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio)
            {
                regex = new System.Text.RegularExpressions.Regex(@"m\s?=\s?audio");
                match = regex.Match(sdp);
                // The text is cut again after the audio m-line, starting from the already
                // shortened video text.
                sdp = LegacyStringHelper.ExtractBetweenChars(sdp, match.Value, new char[] { ' ' }, new char[] { });
                audioPayload = LegacyStringHelper.ExtractBetweenChars(sdp, @"RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(audioPayload))
                {
                    AudioPayloadType = int.Parse(audioPayload);
                    if (UseTrackNames)
                    {
                        AudioTrackUrl = "track" + LegacyStringHelper.ExtractBetweenChars(sdp, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                    }
                    AudioControlUrl = LegacyStringHelper.ExtractBetweenChars(sdp, "control", new char[] { ':' }, new char[] { '%' });
                    AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";

                    // Lowercasing comes after the control URL is read, so the URL keeps its case
                    // while the rtpmap and mode matches below become case-insensitive.
                    sdp = sdp.ToLower();
                    // The codec name is what follows "rtpmap" from a space up to the first '/',
                    // e.g. "mpeg4-generic" from "a=rtpmap:97 MPEG4-GENERIC/16000".
                    string rtpmap = LegacyStringHelper.ExtractBetweenChars(sdp, "rtpmap", new char[] { ' ' }, new char[] { '/' });
                    // The blob is a 4-byte little-endian length written by
                    // BinaryWriter.Write(int), the format name in UTF-8 and, for AAC and G726, a
                    // trailing parameter string with no length, so a reader takes it as the rest
                    // of the bytes. The length counts characters, which equals the byte count only
                    // for ASCII names.
                    System.IO.MemoryStream ms = new System.IO.MemoryStream();
                    System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms);
                    string format = string.Empty;
                    // The checks run in order, so a name containing "mpeg" wins over the later
                    // ones; any codec not matched falls through to G711A.
                    if (rtpmap.Contains("mpeg"))   //Стандарт
                    {
                        format = global::Basic.Deprecated.EncodingFormats.AAC.ToString();
                        string mode = LegacyStringHelper.ExtractBetweenChars(sdp, "mode", new char[] { ';' }, new char[] { '%' });

                        bw.Write(format.Length);
                        bw.Write(Encoding.UTF8.GetBytes(format));
                        bw.Write(Encoding.UTF8.GetBytes(mode));
                    }
                    else if (rtpmap.Contains("726"))   //ADPCM 16 кбит/c
                    {
                        format = global::Basic.Deprecated.EncodingFormats.G726.ToString();
                        // For G726 the stored parameter is the text between "726-" and the next
                        // '/', e.g. "16" from "g726-16/8000".
                        string mode = LegacyStringHelper.ExtractBetweenChars(sdp, "726", new char[] { '-' }, new char[] { '/' });

                        bw.Write(format.Length);
                        bw.Write(Encoding.UTF8.GetBytes(format));
                        bw.Write(Encoding.UTF8.GetBytes(mode));
                    }
                    else if (rtpmap.Contains("amr"))
                    {
                        format = global::Basic.Deprecated.EncodingFormats.GSMAMR.ToString();

                        bw.Write(format.Length);
                        bw.Write(Encoding.UTF8.GetBytes(format));
                    }
                    else  //PCMA (стандарт) по умолчанию
                    {
                        format = global::Basic.Deprecated.EncodingFormats.G711A.ToString();

                        bw.Write(format.Length);
                        bw.Write(Encoding.UTF8.GetBytes(format));
                    }
                    // The stream is rewound and copied into a new array of its full length before
                    // both writer and stream are closed.
                    AudioCodecConfig = new byte[(int)ms.Length];
                    ms.Seek(0, System.IO.SeekOrigin.Begin);
                    ms.Read(AudioCodecConfig, 0, (int)ms.Length);
                    bw.Close();
                    ms.Close();

                    // Set to VideoAndAudio even when only audio was requested.
                    NegotiatedStreamType = RtspStreamType.VideoAndAudio;
                }
                else
                {
                    // A missing audio payload is not a failure: the session falls back to video
                    // only and true is still returned.
                    NegotiatedStreamType = RtspStreamType.VideoOnly;
                    LogFacade.LogErrorMessage("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }
            else
            {
                NegotiatedStreamType = RtspStreamType.VideoOnly;
            }
            #endregion

            return true;
        }

        //парсер ответов на setup (для видео)
        public override bool ParseSetupResponse(string response, bool flag)
        {
            // With no timeout the session uses 15; SessionTimeout is set before the Session check,
            // so it changes even when the method later returns false. Int32.Parse throws if the
            // text after '=' is not a plain number.
            string timeout = LegacyStringHelper.ExtractBetweenChars(response, "timeout", new char[] { '=' }, new char[] { });
            if (string.IsNullOrEmpty(timeout))
            {
                SessionTimeout = 15;
            }
            else
            {
                SessionTimeout = Int32.Parse(timeout);
            }
            // The id ends at ';' or a line end, so a ";timeout=60" suffix is not part of it;
            // without an id the SETUP counts as failed.
            SessionId = LegacyStringHelper.ExtractBetweenChars(response, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(SessionId))
            {
                return false;
            }
            // Interleaved TCP channels are tried first; for a UDP transport the client_port pair
            // fills the same fields, so RtpChannel and RtcpChannel then hold port numbers as text.
            // For "interleaved=0-1;" they are "0" and "1".
            RtpChannel = LegacyStringHelper.ExtractBetweenChars(response, "interleaved", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(RtpChannel))
            {
                RtpChannel = LegacyStringHelper.ExtractBetweenChars(response, "client_port", new char[] { '=' }, new char[] { '-' });
                if (string.IsNullOrEmpty(RtpChannel))
                {
                    return false;
                }
            }
            RtcpChannel = LegacyStringHelper.ExtractBetweenChars(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(RtcpChannel))
            {
                RtcpChannel = LegacyStringHelper.ExtractBetweenChars(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
                if (string.IsNullOrEmpty(RtcpChannel))
                {
                    return false;
                }
            }

            // The numeric ports are optional and each is set only when found; missing ones keep
            // their previous values, 0 at first.
            string port = LegacyStringHelper.ExtractBetweenChars(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (!string.IsNullOrEmpty(port))
            {
                ClientRtpPort = Int32.Parse(port);
            }
            port = LegacyStringHelper.ExtractBetweenChars(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (!string.IsNullOrEmpty(port))
            {
                ClientRtcpPort = Int32.Parse(port);
            }
            port = LegacyStringHelper.ExtractBetweenChars(response, "server_port", new char[] { '=' }, new char[] { '-' });
            if (!string.IsNullOrEmpty(port))
            {
                ServerRtpPort = Int32.Parse(port);
            }
            port = LegacyStringHelper.ExtractBetweenChars(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (!string.IsNullOrEmpty(port))
            {
                ServerRtcpPort = Int32.Parse(port);
            }

            return true;
        }

        //парсер ответов на setup (для аудио)
        public override bool ParseTransport(string response, bool flag)
        {
            // Same rules as ParseSetupResponse, but the results go to the separate audio fields,
            // and the session id and timeout are left as they are.
            TransportRtpChannel = LegacyStringHelper.ExtractBetweenChars(response, "interleaved", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(TransportRtpChannel))
            {
                TransportRtpChannel = LegacyStringHelper.ExtractBetweenChars(response, "client_port", new char[] { '=' }, new char[] { '-' });
                if (string.IsNullOrEmpty(TransportRtpChannel))
                {
                    return false;
                }
            }
            TransportRtcpChannel = LegacyStringHelper.ExtractBetweenChars(response, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(TransportRtcpChannel))
            {
                TransportRtcpChannel = LegacyStringHelper.ExtractBetweenChars(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
                if (string.IsNullOrEmpty(TransportRtcpChannel))
                {
                    return false;
                }
            }

            // As for video, each audio port is parsed only when present and otherwise keeps its
            // earlier value.
            string port = LegacyStringHelper.ExtractBetweenChars(response, "client_port", new char[] { '=' }, new char[] { '-' });
            if (!string.IsNullOrEmpty(port))
            {
                SetupClientRtpPort = Int32.Parse(port);
            }
            port = LegacyStringHelper.ExtractBetweenChars(response, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (!string.IsNullOrEmpty(port))
            {
                SetupClientRtcpPort = Int32.Parse(port);
            }
            port = LegacyStringHelper.ExtractBetweenChars(response, "server_port", new char[] { '=' }, new char[] { '-' });
            if (!string.IsNullOrEmpty(port))
            {
                SetupServerRtpPort = Int32.Parse(port);
            }
            port = LegacyStringHelper.ExtractBetweenChars(response, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (!string.IsNullOrEmpty(port))
            {
                SetupServerRtcpPort = Int32.Parse(port);
            }

            return true;
        }
    }
}
