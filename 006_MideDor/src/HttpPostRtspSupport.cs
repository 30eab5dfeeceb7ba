/*
 * Parses the text of RTSP replies and reassembles RTP payload bytes into media units.
 * RtspTrackParser overrides four base-class hooks. One reads an SDP description to fill the video,
 * audio and metadata payload types, track ids, control URLs and an audio format blob, then derives
 * the negotiated stream type from the audio and metadata flags. The other three read the Session
 * and Transport headers of successive SETUP replies into first, second and third channel and port
 * fields, every lookup going through StringParseHelper.GetFieldValue with a field name plus lead
 * and stop characters. FrameBuffer7 gathers packets with a running byte total and joins them on
 * request, and its static methods cut a byte array at each occurrence of a divider into separate
 * NAL units.
 */
using Basic.Deprecated;
using MideDor.DevCon.KD.Basic.RTP.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

#region class RtspTrackParser

/// <summary>
/// Базовый RTSP-клиент
/// </summary>
public class RtspTrackParser : RtspSessionBase3
{
    #region handlers of client outputs

    /// <summary>
    /// Метод, вызываемый перед парсингом SDP
    /// </summary>
    /// <param name="data">Строка для парсинга</param>        
    /// <param name="IsUDP">UDP или TCP интерливед?</param>
    /// <returns>True: разбор прошел успешно; False: иначе</returns>
    public override bool ParseMediaDescription(string data, bool IsUDP)
    {
        // Strings are immutable, so Clone hands back the same text and the Replace calls below
        // build new strings, leaving the caller's data untouched.
        string workstring = (string)data.Clone();

        //Удаляем все CR и LF, заменив их на %
        workstring = workstring.Replace('\x0d', '%');
        // After both replacements, every line end is '%', so the lookups below can use that single
        // character as a field terminator.
        workstring = workstring.Replace('\x0a', '%');

        // Content-Base is only overwritten when the reply carries a non-empty value, so a
        // previously set base survives a description without one.
        string s = StringParseHelper.GetFieldValue(workstring, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();

        if (!string.IsNullOrEmpty(s))
            ContentBase = s;

        // Matches the video media line with optional whitespace on either side of '=', as in
        // "m=video" or "m = video".
        Regex regVideo = new Regex(@"m\s?=\s?video");

        Match videoDescription = regVideo.Match(workstring);

        // From here on, workstring is whatever the helper returns for the matched video line, so
        // the following video lookups run on that result rather than on the whole description.
        workstring = StringParseHelper.GetFieldValue(workstring, videoDescription.Value, new char[] { ' ' }, new char[] { });

        PayloadTypeText = StringParseHelper.GetFieldValue(workstring, "0", new char[] { ' ' }, new char[] { ' ' });

        // In an SDP media line the payload format number follows the protocol, e.g. "m=video 0
        // RTP/AVP 96" gives "96"; int.Parse throws if that text is not an integer.
        string vPort = StringParseHelper.GetFieldValue(workstring, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

        // Video is the one mandatory track: without its payload type the method reports failure
        // before any audio or metadata parsing.
        if (!string.IsNullOrEmpty(vPort))
            VideoPayloadType = int.Parse(vPort);
        else
            return false;

        if (IsTrackIdEnabled)
        {
            // The lookup is keyed on "trac" with 'k' as the lead character, so a control value
            // such as "track1" should yield "1" and become "track1"; an empty result leaves
            // exactly "track", which triggers the fallback below.
            VideoTrackId = "track" + (StringParseHelper.GetFieldValue(workstring, "trac", new char[] { 'k' }, new char[] { '%', '\x0d', '?' }));

            if (VideoTrackId == "track")
            {
                // Fallback for servers naming tracks as "videoID=<n>", keeping the "videoID="
                // prefix in the stored id.
                VideoTrackId = "videoID=" + (StringParseHelper.GetFieldValue(workstring, "videoID", new char[] { '=' }, new char[] { '%', '\x0d', '?' }));
            }
        }

        VideoControlUrl = StringParseHelper.GetFieldValue(workstring, "control", new char[] { ':' }, new char[] { '%' });
        // Only an absolute control value containing "rtsp" is kept; a relative one like "track1"
        // becomes an empty string.
        VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";

        // The availability flags are assigned below after this reset, and the negotiated type at
        // the end is derived only from them.
        StreamState.Reset();

        // Audio is parsed only when the requested stream type includes audio; otherwise
        // AudioAvailable keeps whatever state the reset left.
        if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio || RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            regVideo = new Regex(@"m\s?=\s?audio");

            Match m = regVideo.Match(workstring);

            if (!string.IsNullOrEmpty(m.Value))
            {
                // Narrows workstring to the helper result for the audio line, so the audio payload
                // type, track and control lookups come from that section.
                workstring = StringParseHelper.GetFieldValue(workstring, m.Value, new char[] { ' ' }, new char[] { });

                string vPort1 = StringParseHelper.GetFieldValue(workstring, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

                if (!string.IsNullOrEmpty(vPort1))
                {
                    AudioPayloadType = int.Parse(vPort1);

                    if (IsTrackIdEnabled)
                    {
                        // Same "track"/"audioID=" fallback scheme as for video, applied to the
                        // audio section.
                        AudioTrackId = "track" + (StringParseHelper.GetFieldValue(workstring, "trac", new char[] { 'k' }, new char[] { '%', '\x0d', '?' }));

                        if (AudioTrackId == "track")
                        {
                            AudioTrackId = "audioID=" + (StringParseHelper.GetFieldValue(workstring, "audioID", new char[] { '=' }, new char[] { '%', '\x0d', '?' }));
                        }
                    }

                    AudioControlUrl = StringParseHelper.GetFieldValue(workstring, "control", new char[] { ':' }, new char[] { '%' });
                    AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";

                    // A lower-cased copy makes the codec checks case-insensitive, e.g.
                    // "MPEG4-GENERIC/16000" matches "mpeg".
                    string s1 = workstring.ToLower();
                    // The rtpmap value up to '/' names the codec; the checks below test it in
                    // order mpeg, 726, amr, and anything else, including an empty value, falls
                    // through to G711.
                    string audioEncoding = StringParseHelper.GetFieldValue(s1, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                    // AudioFormatInfo is laid out as a 4-byte little-endian int holding the format
                    // name's character count (equal to its byte count for ASCII names), then the
                    // UTF-8 name, then for AAC and G726 an unprefixed mode string that runs to the
                    // end.
                    MemoryStream ms = new MemoryStream();
                    BinaryWriter bw = new BinaryWriter(ms);

                    string EncodingFormat = string.Empty;

                    if (audioEncoding.Contains("mpeg"))
                    {
                        EncodingFormat = EncodingFormats.AudioAac.ToString();

                        // For AAC the text after "mode" and ';' up to the next '%' is appended as
                        // the mode string.
                        string mode = StringParseHelper.GetFieldValue(s1, "mode", new char[] { ';' }, new char[] { '%' });
                        bw.Write(EncodingFormat.Length);
                        bw.Write(Encoding.UTF8.GetBytes(EncodingFormat));
                        bw.Write(Encoding.UTF8.GetBytes(mode));
                    }
                    else if (audioEncoding.Contains("726"))
                    {
                        EncodingFormat = EncodingFormats.AudioG726.ToString();

                        // For G726 the rate after "726-" is taken, e.g. "g726-32/8000" gives "32",
                        // so the blob is 09 00 00 00, "AudioG726", "32": 15 bytes in all.
                        string sMode = StringParseHelper.GetFieldValue(s1, "726", new char[] { '-' }, new char[] { '/' });

                        bw.Write(EncodingFormat.Length);
                        bw.Write(Encoding.UTF8.GetBytes(EncodingFormat));
                        bw.Write(Encoding.UTF8.GetBytes(sMode));
                    }
                    else if (audioEncoding.Contains("amr"))
                    {
                        EncodingFormat = EncodingFormats.AudioAmr.ToString();
                        bw.Write(EncodingFormat.Length);
                        bw.Write(Encoding.UTF8.GetBytes(EncodingFormat));
                    }
                    else
                    {
                        EncodingFormat = EncodingFormats.AudioG711.ToString();
                        bw.Write(EncodingFormat.Length);
                        bw.Write(Encoding.UTF8.GetBytes(EncodingFormat));
                    }

                    // The stream is read back from position 0 into an array sized to its full
                    // length, so AudioFormatInfo holds every byte written above.
                    AudioFormatInfo = new byte[(int)ms.Length];

                    ms.Seek(0, SeekOrigin.Begin);
                    ms.Read(AudioFormatInfo, 0, (int)ms.Length);

                    bw.Close();
                    ms.Close();

                    StreamState.AudioAvailable = true;
                }
                else
                {
                    StreamState.AudioAvailable = false;
                    // A matched audio line without a payload type is treated the same as no audio
                    // line at all: the flag is cleared and an error is logged.
                    Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }
            else
            {
                StreamState.AudioAvailable = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }


        // Metadata is parsed only when the requested type includes metadata.
        if (RequestedStreamType == RtspStreamType.MetadataOnly || RequestedStreamType == RtspStreamType.VideoAndMetadata || RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            regVideo = new Regex(@"m\s?=\s?audio");

            Match m = regVideo.Match(workstring);

            // workstring is narrowed twice, by the audio line match and then by the next "m=", so
            // the metadata lookups run on what follows those two positions.
            workstring = StringParseHelper.GetFieldValue(workstring, m.Value, new char[] { ' ' }, new char[] { });
            workstring = StringParseHelper.GetFieldValue(workstring, "m=", new char[] { ' ' }, new char[] { });

            string mPort = StringParseHelper.GetFieldValue(workstring, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

            if (!string.IsNullOrEmpty(mPort))
            {
                MetadataPayloadType = int.Parse(mPort);

                if (IsTrackIdEnabled)
                {
                    // Metadata track ids have no named fallback: an empty lookup leaves exactly
                    // "track".
                    MetadataTrackId = "track" + (StringParseHelper.GetFieldValue(workstring, "trac", new char[] { 'k' }, new char[] { '%', '\x0d', '?' }));
                }

                MetadataControlUrl = StringParseHelper.GetFieldValue(workstring, "control", new char[] { ':' }, new char[] { '%' });
                MetadataControlUrl = MetadataControlUrl.Contains("rtsp") ? MetadataControlUrl : "";

                StreamState.MetadataAvailable = true;
            }
            else
            {
                StreamState.MetadataAvailable = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }

        }

        // A video-only request clears both flags regardless of what the description offered, which
        // forces VideoOnly below.
        if (RequestedStreamType == RtspStreamType.VideoOnly)
        {
            StreamState.AudioAvailable = false;
            StreamState.MetadataAvailable = false;
        }

        // The four branches cover every combination of the two flags, so NegotiatedStreamType is
        // always assigned; video is implied because a missing video payload type already returned
        // false.
        if (StreamState.MetadataAvailable && StreamState.AudioAvailable)
        {
            NegotiatedStreamType = RtspStreamType.VideoaAndAudioAndMetadata;
        }
        else if (StreamState.MetadataAvailable && !StreamState.AudioAvailable)
        {
            NegotiatedStreamType = RtspStreamType.VideoAndMetadata;
        }
        else if (!StreamState.MetadataAvailable && StreamState.AudioAvailable)
        {
            NegotiatedStreamType = RtspStreamType.VideoAndAudio;
        }
        else if (!StreamState.MetadataAvailable && !StreamState.AudioAvailable)
        {
            NegotiatedStreamType = RtspStreamType.VideoOnly;
        }

        return true;
    }

    /// <summary>
    /// Метод, вызываемый перед парсингом SETUP
    /// </summary>
    /// <param name="data">Строка для парсинга</param>
    /// <param name="IsUDP">UDP или TCP интерливед?</param>
    /// <returns>True: разбор прошел успешно; False: иначе</returns>
    public override bool ParseSessionHeaders(string data, bool IsUDP)
    {
        // The timeout parameter of the Session header, e.g. "Session: 1234;timeout=60" gives 60;
        // when absent, 15 is used.
        string timeout = StringParseHelper.GetFieldValue(data, "timeout", new char[] { '=' }, new char[] { ';', '\n', '\x0d' });
        if (string.IsNullOrEmpty(timeout))
            SessionTimeout = 15;
        else
            SessionTimeout = int.Parse(timeout);

        // The session id is the Session header value up to ';' or a line end, so "1234;timeout=60"
        // gives "1234"; a reply without it is a failure.
        SessionId = StringParseHelper.GetFieldValue(data, "Session", new char[] { ':' }, new char[] { ';', '\n', '\x0d' });

        if (string.IsNullOrEmpty(SessionId))
            return false;

        // The first number of the Transport pair is the RTP channel: "interleaved=0-1" gives "0",
        // and when interleaving is absent "client_port=5000-5001" gives "5000".
        RtpChannelText = StringParseHelper.GetFieldValue(data, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(RtpChannelText))
        {
            RtpChannelText = StringParseHelper.GetFieldValue(data, "client_port", new char[] { '=' }, new char[] { '-' });

            if (string.IsNullOrEmpty(RtpChannelText))
                return false;
        }

        // The number after '-' in the same pair is the RTCP channel, e.g. "1" or "5001"; a reply
        // offering neither form fails.
        RtcpChannelText = StringParseHelper.GetFieldValue(data, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\x0d' });
        if (string.IsNullOrEmpty(RtcpChannelText))
        {
            RtcpChannelText = StringParseHelper.GetFieldValue(data, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\x0d' });

            if (string.IsNullOrEmpty(RtcpChannelText))
                return false;
        }


        // Port fields are set only when the reply lists client_port or server_port; with
        // interleaved TCP transport they keep their earlier values.
        string EndPoint = StringParseHelper.GetFieldValue(data, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(EndPoint))
            PrimaryClientRtpPort = int.Parse(EndPoint);

        EndPoint = StringParseHelper.GetFieldValue(data, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\x0d' });
        if (!string.IsNullOrEmpty(EndPoint))
            PrimaryClientRtcpPort = int.Parse(EndPoint);

        // Server ports follow the same '='/'-' split, e.g. "server_port=6970-6971" gives 6970 and
        // 6971.
        EndPoint = StringParseHelper.GetFieldValue(data, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(EndPoint))
            PrimaryServerRtpPort = int.Parse(EndPoint);

        EndPoint = StringParseHelper.GetFieldValue(data, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\x0d' });
        if (!string.IsNullOrEmpty(EndPoint))
            PrimaryServerRtcpPort = int.Parse(EndPoint);

        return true;
    }

    /// <summary>
    /// Метод, вызываемый перед парсингом SETUP2
    /// </summary>
    /// <param name="data">Строка для парсинга</param>
    /// <param name="IsUDP">UDP или TCP интерливед?</param>
    /// <returns>True: разбор прошел успешно; False: иначе</returns>
    public override bool ParseInterleavedChannels(string data, bool IsUDP)
    {

        // Same Transport parsing as ParseSessionHeaders, stored into the second set of channel
        // fields; no Session header is read here.
        SecondRtpChannelText = StringParseHelper.GetFieldValue(data, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(SecondRtpChannelText))
        {
            SecondRtpChannelText = StringParseHelper.GetFieldValue(data, "client_port", new char[] { '=' }, new char[] { '-' });

            if (string.IsNullOrEmpty(SecondRtpChannelText))
                return false;
        }

        SecondRtcpChannelText = StringParseHelper.GetFieldValue(data, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\x0d' });
        if (string.IsNullOrEmpty(SecondRtcpChannelText))
        {
            SecondRtcpChannelText = StringParseHelper.GetFieldValue(data, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\x0d' });

            if (string.IsNullOrEmpty(SecondRtcpChannelText))
                return false;
        }

        // Second-stream ports are filled only when present, as for the first stream.
        string EndPoint = StringParseHelper.GetFieldValue(data, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(EndPoint))
            SecondaryClientRtpPort = int.Parse(EndPoint);

        EndPoint = StringParseHelper.GetFieldValue(data, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\x0d' });
        if (!string.IsNullOrEmpty(EndPoint))
            SecondaryClientRtcpPort = int.Parse(EndPoint);

        EndPoint = StringParseHelper.GetFieldValue(data, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(EndPoint))
            SecondaryServerRtpPort = int.Parse(EndPoint);

        EndPoint = StringParseHelper.GetFieldValue(data, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\x0d' });
        if (!string.IsNullOrEmpty(EndPoint))
            SecondaryServerRtcpPort = int.Parse(EndPoint);

        return true;
    }

    /// <summary>
    /// Метод, вызываемый перед парсингом SETUP3
    /// </summary>
    /// <param name="data">Строка для парсинга</param>
    /// <param name="IsUDP">UDP или TCP интерливед?</param>
    /// <returns>True: разбор прошел успешно; False: иначе</returns>
    public override bool ParseClientPortChannels(string data, bool IsUDP)
    {
        // Third-stream parsing reads only the RTP and RTCP channel texts; no port fields are set
        // for this stream.
        ThirdRtpChannelText = StringParseHelper.GetFieldValue(data, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(ThirdRtpChannelText))
        {
            ThirdRtpChannelText = StringParseHelper.GetFieldValue(data, "client_port", new char[] { '=' }, new char[] { '-' });

            if (string.IsNullOrEmpty(ThirdRtpChannelText))
                return false;
        }

        // Fails unless an RTCP number is found after '-' in either the interleaved or the
        // client_port pair.
        ThirdRtcpChannelText = StringParseHelper.GetFieldValue(data, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\x0d' });
        if (string.IsNullOrEmpty(ThirdRtcpChannelText))
        {
            ThirdRtcpChannelText = StringParseHelper.GetFieldValue(data, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\x0d' });

            if (string.IsNullOrEmpty(ThirdRtcpChannelText))
                return false;
        }

        return true;
    }

    #endregion //handlers of rtsp server outputs
}

#endregion //class RtspTrackParser

#region class FrameBuffer7

/// <summary>
/// Сбор и проверка пакетов RTP (поток PES)
/// </summary>
public class FrameBuffer7
{
    // Защита от переполнения буфера
    private const long MAX_BUFFER_SIZE = 41943040;  // 40 mb

    // Реальная длина буфера
    private long _lenghtBuffer;
    // Пакеты поступающие в функцию
    private List<byte[]> incomingPackets = new List<byte[]>();

    public FrameBuffer7()
    {
    }

    public void CleanBuffer()
    {
        incomingPackets.Clear();
        _lenghtBuffer = 0;
    }

    /// <summary>
    /// Метод, собирающий апкеты в общий поток
    /// </summary>
    /// <param name="aIncomingPacket">Входящий пакет</param>
    /// <param name="aSendOnEverySet">Нужно ли делать отправку после каждого набора</param>
    /// <returns>Првавильный NAL</returns>
    public byte[] ReassemblePES(byte[] aIncomingPacket, bool aSendOnEverySet)
    {
        if (aIncomingPacket == null)
            return null;

        // Добавляем текущий пакет в список
        incomingPackets.Add(aIncomingPacket);
        // The running total must stay equal to the summed lengths of the stored packets, since it
        // sizes the joined array below.
        _lenghtBuffer += aIncomingPacket.Length;

        // When true, every packet gathered so far is joined in arrival order and returned, e.g.
        // packets of 100 and then 200 bytes give one 300-byte array; when false the packet is only
        // stored and null is returned.
        if (aSendOnEverySet)
        {
            // Создаем массив с длинной буфера
            byte[] valuePacket = new byte[_lenghtBuffer];
            // Переменная смещения
            int lenght = 0;
            // Переписываем буфер в единный массив
            for (int i = 0; i < incomingPackets.Count; i++)
            {
                // Текущий пакет
                byte[] bffr = incomingPackets[i];
                // Копируем
                Buffer.BlockCopy(bffr, 0, valuePacket, lenght, bffr.Length);
                // Добавляем к смещению продленность скопированного массива
                lenght += bffr.Length;
            }
            // Clearing after the copy makes the next call start a new unit.
            CleanBuffer();
            // Возвращаем нал
            return valuePacket;
        }
        else
        {
            // Если привышен размер - очищаем
            if (_lenghtBuffer > MAX_BUFFER_SIZE)
                CleanBuffer();
        }
        // A null return means nothing is ready yet, or the packet was null.
        return null;

    }

    /// <summary>
    /// Разбор входящих пакетов при потоке вида [ 0 0 0 1 Nal-Unit ]+
    /// </summary>
    /// <param name="userData">Данные пакета</param>
    /// <param name="divider">Разделитель</param>
    /// <returns>Список правильно собранных NAL-Unit</returns>
    public static List<byte[]> SplitoutNAL1stFormat(byte[] userData, byte[] divider)
    {
        List<byte[]> values = new List<byte[]>(4);

        // Null or empty input or divider yields an empty list; bytes before the first divider are
        // never returned.
        if (userData == null || divider == null || userData.Length < 1 || divider.Length < 1)
            return values;

        // Определяем индекс первого появления разделителя
        int idxStart = ByteSearch.IndexOf2(userData, divider, 0, userData.Length);
        // Пока он не равняется -1, выполняем
        while (idxStart >= 0)
        {
            // Если индекс больше размера данных - выходим
            if (idxStart + divider.Length >= userData.Length) break;

            // если данные - заголовок с временем в мс - отдаем весь массив
            if (userData[idxStart + divider.Length] == 0xb6)
            {
                // The chunk runs from this divider to the end of the data, and no further dividers
                // are searched.
                byte[] result = new byte[userData.Length - idxStart];
                Buffer.BlockCopy(userData, idxStart, result, 0, result.Length);

                values.Add(result);
                break;
            }

            // Определяем индекс второго разделителя - нового NAL
            int idxStop = ByteSearch.IndexOf2(userData, divider, idxStart + divider.Length, userData.Length - idxStart - divider.Length);

            // A found index always lies after idxStart, so > 0 means found; each unit keeps its
            // leading divider, e.g. 00 00 00 01 65 AA 00 00 00 01 41 BB splits into two 6-byte
            // arrays.
            if (idxStop > 0)
            {
                // Переписываем разностью BEGIN_NEXT_NAL - BEGIN_CURRENT_NAL значения в NAL-Unit
                byte[] result = new byte[idxStop - idxStart];
                Buffer.BlockCopy(userData, idxStart, result, 0, result.Length);
                // Сохраняем в структуре
                values.Add(result);
            }
            else
            {
                // Если второго разделителя нет, значит пакет - последний
                // переписываем данные и отдаем
                byte[] result = new byte[userData.Length - idxStart];
                Buffer.BlockCopy(userData, idxStart, result, 0, result.Length);

                values.Add(result);
            }

            // A negative idxStop ends the loop once the final unit has been added.
            idxStart = idxStop;
        }
        return values;
    }

    /// <summary>
    /// Разбор входящих пакетов при потоке вида [ 0 0 1 Nal-Unit ]+
    /// </summary>
    /// <param name="userData">Данные пакета</param>
    /// <param name="divider">Разделитель</param>
    /// <returns>Список правильно собранных NAL-Unit</returns>
    public static List<byte[]> SplitoutNAL2stFormat(byte[] userData, byte[] divider)
    {
        // Same splitting as the first format, except that a divider ending the data is not
        // rejected and no 0xb6 check is made.
        List<byte[]> values = new List<byte[]>(4);

        if (userData == null || divider == null || userData.Length < 1 || divider.Length < 1)
            return values;

        // Определяем смещение первого появления разделителя
        int offset = ByteSearch.IndexOf2(userData, divider, 0, userData.Length);
        // Пока оно не равняется -1, выполняем
        while (offset >= 0)
        {
            // Если смещение больше размера данных - выходим
            if (offset + divider.Length > userData.Length) break;

            // Определяем координату второго разделителя - нового NAL
            int count = ByteSearch.IndexOf2(userData, divider, offset + divider.Length, userData.Length - offset - divider.Length);

            if (count > 0)
            {
                // Переписываем данные NAL
                byte[] result = new byte[count - offset];
                Buffer.BlockCopy(userData, offset, result, 0, result.Length);
                // Сохраняем в структуре
                values.Add(result);
            }
            else
            {
                // Если второго разделителя нет, значит пакет - последний
                // переписываем данные и отдаем
                if (offset == 0)
                {
                    // When the only divider is at the very start, the caller's array itself goes
                    // into the list rather than a copy, so changes to it show in the result.
                    values.Add(userData);
                }
                else
                {
                    byte[] result = new byte[userData.Length - offset];
                    Buffer.BlockCopy(userData, offset, result, 0, result.Length);

                    values.Add(result);
                }
            }

            // A negative count ends the loop after the last unit.
            offset = count;
        }

        return values;
    }

    /// <summary>
    /// Разбор входящих пакетов при потоке вида [ 0 0 0 1 Nal-Unit ]+
    /// </summary>
    /// <param name="userData">Данные пакета</param>
    /// <param name="divider">Разделитель</param>
    /// <returns>Список правильно собранных NAL-Unit</returns>
    public static List<byte[]> SplitoutNAL3stFormat(byte[] userData, byte[] divider)
    {
        List<byte[]> values = new List<byte[]>(4);

        if (userData == null || divider == null || userData.Length < 1 || divider.Length < 1)
            return values;

        // Определяем смещение первого появления разделителя
        int offset = ByteSearch.IndexOf2(userData, divider, 0, userData.Length);
        // Пока оно не равняется -1, выполняем
        while (offset >= 0)
        {
            // Если смещение больше размера данных - выходим
            if (offset + divider.Length > userData.Length) break;

            // Определяем координату второго разделителя - нового NAL
            int count = ByteSearch.IndexOf2(userData, divider, offset + divider.Length, userData.Length - offset - divider.Length);

            if (count > 0)
            {
                // Переписываем данные NAL
                byte[] result = new byte[count - offset + 1];
                Buffer.BlockCopy(userData, offset, result, 1, result.Length - 1);
                // Сохраняем в структуре
                values.Add(result);
            }
            else
            {
                // Если второго разделителя нет, значит пакет - последний
                // переписываем данные и отдаем
                if (offset == 0)
                {
                    values.Add(userData);
                }
                else
                {
                    // The last unit gets the same leading zero byte when it starts after offset 0.
                    byte[] result = new byte[userData.Length - offset + 1];
                    Buffer.BlockCopy(userData, offset, result, 1, result.Length - 1);

                    values.Add(result);
                }
            }

            offset = count;
        }

        return values;
    }
}
#endregion //class FrameBuffer7
