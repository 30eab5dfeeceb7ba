/*
 * Parses the SDP text of an RTSP DESCRIBE response into the video, audio and metadata fields of
 * the inherited RtspResponseParser. CR and LF are replaced by '%' so that SDPKey.GetFieldValue can
 * treat '%' as the end of a line, and each media section is located by a regex on its m= line.
 * Video is mandatory even when AudioOnly or MetadataOnly is requested: without an m=video line or
 * its payload type the method returns false. Audio and metadata are parsed only for the requested
 * stream types, and the Capabilities flags set along the way decide the final StreamType.
 */
using MideDor.DevCon.GallaDor.Basic.RTP.Core;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;
using Basic.Deprecated;
using MideDor.DevCon.Acumen.Basic.RTP.Core;
using RtspResponseParser2 = RtspResponseParser;
using NetworkStreamType = MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType;

/// <summary>
/// Класс для получения ключевых полей из RTP-сообщения в формате SDP
/// </summary>
public class RtspSessionParser4 : RtspResponseParser2
{
    /// <summary>
    /// Метод для получения ключевых полей из RTP-сообщения в формате SDP
    /// </summary>
    /// <param name="str">Сообщение для парсинга</param>
    /// <returns>попытка парсинга сообщения умышленно останавливается, 
    /// если не удалось извлечь видео-часть сообщения. Тогда возвращается false</returns>
    public override bool ParseDescribeResponse(string str, bool flag)
    {
        // string.Clone returns the same instance; strings are immutable, so the Replace calls
        // never alter str, which is reread for the audio search.
        string streamInfoString = (string)str.Clone();
        // CR and LF each become their own '%', so a CRLF line ending turns into "%%".
        streamInfoString = streamInfoString.Replace("\r", "%");
        streamInfoString = streamInfoString.Replace("\n", "%");

        string videoRTPdata;
        string audiomask;
        string metadataRTPdata;

        // Content-Base comes from the response headers; Trim drops the space left after the colon,
        // and an empty result keeps the previous ContentBaseUrl.
        string baseControl = SDPKey.GetFieldValue(streamInfoString, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
        if (!string.IsNullOrEmpty(baseControl))
        {
            ContentBaseUrl = baseControl;
        }

        // Each \s? allows one optional whitespace on either side of '=', so both "m=video" and "m
        // = video" match.
        Regex regex = new Regex("m\\s?=\\s?video");
        Match match = regex.Match(streamInfoString);
        if (string.IsNullOrEmpty(match.Value)) return false; //Не является видеосигналом
        // The text is narrowed using the matched m=video text as key with no end delimiter, so
        // later video lookups search from the video line onward.
        streamInfoString = SDPKey.GetFieldValue(streamInfoString, match.Value, new char[] { ' ' }, new char[] { });

        VideoRtpProfile = SDPKey.GetFieldValue(streamInfoString, "0", new char[] { ' ' }, new char[] { ' ' });

        // For "m=video 0 RTP/AVP 96%" the text after "RTP/AVP " up to '%', '?' or a space is "96";
        // int.Parse throws if that text is not numeric.
        videoRTPdata = SDPKey.GetFieldValue(streamInfoString, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        if (!string.IsNullOrEmpty(videoRTPdata))
        {
            VideoPayloadType = int.Parse(videoRTPdata);
        }
        else return false; //Не является видеосигналом

        if (UseTrackIds)
        {
            // With "trac" as key and 'k' as separator, "a=control:trackID=1%" yields "ID=1" and so
            // VideoTrackId "trackID=1"; an empty result leaves just "track", which triggers the
            // videoID form.
            VideoTrackId = "track" + SDPKey.GetFieldValue(streamInfoString, "trac", new char[] { 'k' }, new char[] { '%', '?' });
            //Если trackID видеоканала отсутствует, то используем videoID
            if (VideoTrackId == "track")
                VideoTrackId = "videoID=" + SDPKey.GetFieldValue(streamInfoString, "videoID", new char[] { '=' }, new char[] { '%', '?' });
        }
        //Адрес видеоканала
        VideoControlUrl = SDPKey.GetFieldValue(streamInfoString, "control", new char[] { ':' }, new char[] { '%' });
        // Only an absolute control URL containing rtsp is kept; a relative value such as trackID=1
        // becomes empty.
        VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";

        // Capabilities is reset on every call so flags from an earlier response do not carry over;
        // HasVideo is set only once the payload type has parsed.
        Capabilities.Reset();
        Capabilities.HasVideo = true;

        /// ANCHOR Audio parse
        if (RequestedStreamType == NetworkStreamType.AudioOnly || RequestedStreamType == NetworkStreamType.VideoAndAudio || RequestedStreamType == NetworkStreamType.VideoaAndAudioAndMetadata) //Если один из этих типов, то пытаемся распознать аудио
        {
            // The audio search starts again from the full original text, because the narrowing
            // done for video can cut off an audio section that comes before the video one.
            streamInfoString = (string)str.Clone(); //Возвращаем исходную строку
            streamInfoString = streamInfoString.Replace("\r", "%");
            streamInfoString = streamInfoString.Replace("\n", "%");

            regex = new Regex("m\\s?=\\s?audio");
            match = regex.Match(streamInfoString);

            if (!string.IsNullOrEmpty(match.Value))
            {
                streamInfoString = SDPKey.GetFieldValue(streamInfoString, match.Value, new char[] { ' ' }, new char[] { });
                // The audio payload type is read the same way as for video, so "m=audio 0 RTP/AVP
                // 97" gives 97.
                audiomask = SDPKey.GetFieldValue(streamInfoString, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(audiomask))
                {
                    AudioPayloadType = int.Parse(audiomask);

                    if (UseTrackIds)
                    {
                        AudioTrackId = "track" + SDPKey.GetFieldValue(streamInfoString, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                        //Если trackID аудиоканала отсутствует, то используем audioID
                        if (AudioTrackId == "track")
                            AudioTrackId = "audioID=" + SDPKey.GetFieldValue(streamInfoString, "audioID", new char[] { '=' }, new char[] { '%', '?' });
                    }
                    //Адрес аудиоканала
                    AudioControlUrl = SDPKey.GetFieldValue(streamInfoString, "control", new char[] { ':' }, new char[] { '%' });
                    AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";

                    //Определяем тип аудиокодека
                    string sourceLower = streamInfoString.ToLower();
                    // The codec name is the lowercased rtpmap text up to the first '/', so it is
                    // compared below against lowercase names.
                    string audio = SDPKey.GetFieldValue(sourceLower, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                    // AudioDecoderConfig holds the encoding name's character count as a 4-byte
                    // little-endian int, then the name as UTF-8, and for MPEG-4 and G.726 a
                    // further UTF-8 string with no length prefix; G726 with bitrate 40 gives 4,
                    // "G726", "40".
                    MemoryStream mstr = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(mstr);

                    string encoding = string.Empty;
                    // These are substring tests checked in order, so the first matching name wins.
                    if (audio.Contains("mpeg"))
                    {
                        encoding = EncodingFormats.MPEG4GenericAudio.ToString();
                        // The mode value is taken from the lowercased text, so it is stored in
                        // lowercase.
                        string mode = SDPKey.GetFieldValue(sourceLower, "mode", new char[] { ';' }, new char[] { '%' });
                        writer.Write(encoding.Length);
                        writer.Write(Encoding.UTF8.GetBytes(encoding));
                        writer.Write(Encoding.UTF8.GetBytes(mode));
                    }
                    //726-40 - формат на Beward
                    else if (audio.Contains("726"))
                    {
                        encoding = EncodingFormats.G726.ToString();
                        // For "g726-40/8000" the text between "726-" and '/' gives the bitrate
                        // "40".
                        string bitrate = SDPKey.GetFieldValue(sourceLower, "726", new char[] { '-' }, new char[] { '/' });
                        writer.Write(encoding.Length);
                        writer.Write(Encoding.UTF8.GetBytes(encoding));
                        writer.Write(Encoding.UTF8.GetBytes(bitrate));
                    }
                    else if (audio.Contains("amr"))
                    {
                        encoding = EncodingFormats.AMR.ToString();
                        writer.Write(encoding.Length);
                        writer.Write(Encoding.UTF8.GetBytes(encoding));
                    }
                    else if (audio.Contains("g7231"))
                    {
                        encoding = EncodingFormats.G7231.ToString();
                        writer.Write(encoding.Length);
                        writer.Write(Encoding.UTF8.GetBytes(encoding));
                    }
                    else if (audio.Contains("pcma"))
                    {
                        encoding = EncodingFormats.G711A.ToString();
                        writer.Write(encoding.Length);
                        writer.Write(Encoding.UTF8.GetBytes(encoding));
                    }
                    else if (audio.Contains("pcmu"))
                    {
                        encoding = EncodingFormats.G711U.ToString();
                        writer.Write(encoding.Length);
                        writer.Write(Encoding.UTF8.GetBytes(encoding));
                    }
                    else
                    {
                        // An unknown codec is logged but still ends with HasAudio true and an
                        // Undefined encoding in the config.
                        Logger.Log("Macroscop не поддерживает тип кодека " + audio);
                        encoding = EncodingFormats.Undefined.ToString();
                        writer.Write(encoding.Length);
                        writer.Write(Encoding.UTF8.GetBytes(encoding));
                    }
                    // The whole buffer is copied from position 0 into AudioDecoderConfig before
                    // the writer and stream are closed.
                    AudioDecoderConfig = new byte[mstr.Length];
                    mstr.Seek(0, SeekOrigin.Begin);
                    mstr.Read(AudioDecoderConfig, 0, (int)mstr.Length);

                    writer.Close();
                    mstr.Close();
                    Capabilities.HasAudio = true;
                }
                else
                {
                    // A payload type that cannot be found turns audio off instead of failing the
                    // whole parse.
                    Capabilities.HasAudio = false;
                    Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }
            else
            {
                // A description without any m=audio line also leaves audio off.
                Capabilities.HasAudio = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        /// ANCHOR Metadata parse
        if (RequestedStreamType == NetworkStreamType.MetadataOnly || RequestedStreamType == NetworkStreamType.VideoAndMetadata || RequestedStreamType == NetworkStreamType.VideoaAndAudioAndMetadata) //Если один из этих типов, то пытаемся распознать метадату
        {
            // The search runs on streamInfoString as the steps above left it, not on the original
            // text: metadata is taken from the media section after the audio line, or after the
            // video line when no audio line is found.
            regex = new Regex("m\\s?=\\s?audio");
            match = regex.Match(streamInfoString);
            if (string.IsNullOrEmpty(match.Value))
            {
                regex = new Regex("m\\s?=\\s?video");
                match = regex.Match(streamInfoString);
            }

            streamInfoString = SDPKey.GetFieldValue(streamInfoString, match.Value, new char[] { ' ' }, new char[] { });
            // Moving on to the next "m=" skips the audio or video section just matched, so the
            // payload type below belongs to the following section.
            streamInfoString = SDPKey.GetFieldValue(streamInfoString, "m=", new char[] { ' ' }, new char[] { });
            metadataRTPdata = SDPKey.GetFieldValue(streamInfoString, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(metadataRTPdata))
            {
                // As for video and audio, a non-numeric payload type makes int.Parse throw.
                MetadataPayloadType = int.Parse(metadataRTPdata);

                if (UseTrackIds)
                {
                    // Unlike video and audio there is no fallback here, so MetadataTrackId can be
                    // just "track".
                    MetadataTrackId = "track" + SDPKey.GetFieldValue(streamInfoString, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                }
                //Адрес канала метаданных
                MetadataControlUrl = SDPKey.GetFieldValue(streamInfoString, "control", new char[] { ':' }, new char[] { '%' });
                MetadataControlUrl = MetadataControlUrl.Contains("rtsp") ? MetadataControlUrl : "";
                Capabilities.HasMetadata = true;
            }
            else
            {
                Capabilities.HasMetadata = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }

        /// ANCHOR Video parse
        if (RequestedStreamType == NetworkStreamType.VideoOnly) //Если требуется только видео-поток, то не даем спарситься аудио и метадате, чтобы не запрашивать их по setup-запросу
        {
            // For VideoOnly the audio and metadata blocks above never run, and these lines make
            // sure neither flag stays set.
            Capabilities.HasAudio = false;
            Capabilities.HasMetadata = false;
        }

        /// ANCHOR Выбор типа потока
        //Создается нужная комбинация типа потока в зависимости от того, какие флаги были выставлены методом
        if (Capabilities.HasVideo && Capabilities.HasAudio && Capabilities.HasMetadata)
        {
            StreamType = NetworkStreamType.VideoaAndAudioAndMetadata;
        }
        else if (Capabilities.HasVideo && Capabilities.HasAudio && !Capabilities.HasMetadata)
        {
            StreamType = NetworkStreamType.VideoAndAudio;
        }
        else if (Capabilities.HasVideo && !Capabilities.HasAudio && Capabilities.HasMetadata)
        {
            StreamType = NetworkStreamType.VideoAndMetadata;
        }
        else if (Capabilities.HasVideo && !Capabilities.HasAudio && !Capabilities.HasMetadata)
        {
            StreamType = NetworkStreamType.VideoOnly;
        }
        else if (!Capabilities.HasVideo && !Capabilities.HasAudio && Capabilities.HasMetadata)
        {
            StreamType = NetworkStreamType.MetadataOnly;
        }
        else if (!Capabilities.HasVideo && Capabilities.HasAudio && !Capabilities.HasMetadata)
        {
            StreamType = NetworkStreamType.AudioOnly;
        }

        // true means video was found; missing audio or metadata only narrows StreamType and logs
        // an error.
        return true;
    }
}
