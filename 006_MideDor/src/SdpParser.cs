/*
 * Reads an SDP description, such as the body of an RTSP DESCRIBE reply, into the parser's
 * inherited stream settings. The parser extracts the video, audio and metadata sections, but only
 * those that RequestedStreamType asks for. Line breaks are first turned into '%' so that
 * ConfigParser.ExtractValue can use '%' as a line-end delimiter. Each section then narrows the
 * working text to the part after its own m= marker. From that part it reads the payload type, an
 * optional track id and an absolute control URL. For video it also reads the H.264 SPS/PPS, and
 * for audio it builds a codec config blob. The StreamFlags set along the way are finally turned
 * into DetectedStreamType.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Text.RegularExpressions;

using Gardalor;
using Gardalor.Config;
using Gardalor.Network.RTP;
using Basic.Deprecated;
using MideDor.DevCon.GallaDor.Basic.RTP.Core;
using System.IO;

public class SdpParser : RtspTrackParser
{
    public SdpParser()
    {
      
    }


    /// <summary>
    /// When c is false, the video payload type is read from the m=video line. When c is true, it is
    /// read from the rtpmap attribute instead. The method returns false only when c is false and no
    /// payload type follows "RTP/AVP" on the video line, and it then leaves the audio and metadata
    /// sections unparsed.
    /// </summary>
    public override bool ParseSdpMedia(string b, bool c)
    {
        string basecameratrackClone = (string)b.Clone();

        // '%' is passed as the end delimiter in most extractions below, so after this replacement
        // each value stops at the end of its line.
        basecameratrackClone = basecameratrackClone.Replace("\r", "%");
        basecameratrackClone = basecameratrackClone.Replace("\n", "%");

        string encodingnumber, audio, metadata;

        //вытащит Content-Base для дальнейшей синхронизации
        string contentBase = ConfigParser.ExtractValue(basecameratrackClone, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
        // An empty or absent Content-Base leaves the existing ContentBase value in place.
        if (!string.IsNullOrEmpty(contentBase))
        {
            ContentBase = contentBase;
        }

        Regex reg = null;
        Match match = null;
        if (RequestedStreamType == NetworkStreamType.VideoOnly || 
            RequestedStreamType == NetworkStreamType.VideoAndAudio ||
            RequestedStreamType == NetworkStreamType.VideoAndMetadata ||
            RequestedStreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            // Allows optional whitespace around '=', so both "m=video" and "m = video" match.
            reg = new Regex(@"m\s?=\s?video");
            match = reg.Match(basecameratrackClone);
            basecameratrackClone = ConfigParser.ExtractValue(basecameratrackClone, match.Value, new char[] { ' ' }, new char[] { });

            PayloadTypeText = ConfigParser.ExtractValue(basecameratrackClone, "0", new char[] { ' ' }, new char[] { ' ' });

            if (!c)
            {

                // For "m=video 0 RTP/AVP 96%", the value after "RTP/AVP " up to '%', '?' or a
                // space is "96", so VideoPayloadType becomes 96.
                encodingnumber = ConfigParser.ExtractValue(basecameratrackClone, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(encodingnumber))
                {
                    VideoPayloadType = int.Parse(encodingnumber);
                }
                else
                {
                    return false;
                }

            }
            else
            {
                // For "a=rtpmap:96 H264/90000", the text between ':' and the next space or 'H' is
                // "96". int.Parse throws FormatException if that text is not a number.
                VideoPayloadType = int.Parse(ConfigParser.ExtractValue(basecameratrackClone, "rtpmap", new char[] { ':' }, new char[] { ' ', 'H' }));
            }

            if (IncludeTrackId)
            {
                // If nothing follows "trac", the id is just "track", and the check below then
                // tries the videoID form.
                VideoTrackId = "track" + ConfigParser.ExtractValue(basecameratrackClone, "trac", new char[] { 'k' }, new char[] { '%', '?' });

                //фильтр для устройств типа Digital для не-ONVIF запросов (архив)
                //в этом случае в конце урла для вызова архива прилагается "?videoID=%d"
                if (VideoTrackId == "track")
                {
                    VideoTrackId = "videoID=" + ConfigParser.ExtractValue(basecameratrackClone, "videoID", new char[] { '=' }, new char[] { '%', '?' });
                }


            }

            //он не обязательно должен идти первым
            VideoControlUrl = ConfigParser.ExtractValue(basecameratrackClone, "control", new char[] { ':' }, new char[] { '%' });
            // Only a value containing "rtsp" is kept, so a relative control value such as
            // "trackID=1" becomes an empty string.
            VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";



            //specialcase: h.264-codec
            //вытащить SPS и PPS для h.264-кодека
            //Формат: SPS,PPS (base64) - смотрите RFC3984
            string sps = "";
            string pps = "";
            string metadatasprop = "";
            metadatasprop = ConfigParser.ExtractValue(basecameratrackClone, "sprop-parameter-sets", new char[] { '=' }, new char[] { '%', '?', ' ', ';' });

            // Without HasConfig, both sps and pps stay empty. With one entry, only the SPS is set.
            // With two or more entries, the first two are used and any others are ignored.
            if (HasConfig)
            {
                string[] content = metadatasprop.Split(',');
                if (content.Length < 2)
                {
                    sps = content[0];
                }
                else
                {
                    sps = content[0];
                    pps = content[1];
                }
            }

            // The H.264 start code is prefixed to both parameter sets so that they can be placed
            // in front of the frame data.
            byte[] magicBytes = FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264);
            
            VideoSpsBytes = ByteArrayHelper.Combine(magicBytes, Base64Decoder.Decode(sps)).ToArray();

            VideoPpsBytes = ByteArrayHelper.Combine(magicBytes, Base64Decoder.Decode(pps)).ToArray();
            // StreamFlags is cleared only here, so a request without video leaves whatever flags
            // were already set until the audio or metadata branch overwrites them.
            StreamFlags.Reset();
            //видео трек был? Запишем
            StreamFlags.HasVideo = true;
        }

        //audio
        if (RequestedStreamType == NetworkStreamType.AudioOnly ||
            RequestedStreamType == NetworkStreamType.VideoAndAudio ||
            RequestedStreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            // The video branch narrowed the working text, so the audio section is searched again
            // in a fresh copy of the full description.
            basecameratrackClone = (string)b.Clone();

            basecameratrackClone = basecameratrackClone.Replace("\r", "%");
            basecameratrackClone = basecameratrackClone.Replace("\n", "%");

            reg = new Regex(@"m\s?=\s?audio");
            match = reg.Match(basecameratrackClone);
            
            // If no m=audio line is found, match.Value is empty, and audio is marked absent
            // instead of being parsed.
            if (!string.IsNullOrEmpty(match.Value))
            {
                basecameratrackClone = ConfigParser.ExtractValue(basecameratrackClone, match.Value, new char[] { ' ' }, new char[] { });

                audio = ConfigParser.ExtractValue(basecameratrackClone, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(audio))
                {
                    AudioPayloadType = int.Parse(audio);

                    //не по стандарту ONVIF, но может понадобиться при различии трека аудио для архива и трека аудио для лайва.
                    if (IncludeTrackId)
                    {
                        AudioTrackId = "track" + ConfigParser.ExtractValue(basecameratrackClone, "trac", new char[] { 'k' }, new char[] { '%', '?' });

                        //фильтр для устройств типа Digital для не-ONVIF запросов (архив)
                        //в этом случае в конце урла для вызова архива прилагается "?audioID=%d"
                        if (AudioTrackId == "track")
                        {
                            AudioTrackId = "audioID=" + ConfigParser.ExtractValue(basecameratrackClone, "audioID", new char[] { '=' }, new char[] { '%', '?' });
                        }
                    }

                    //он не обязательно должен идти первым
                    AudioControlUrl = ConfigParser.ExtractValue(basecameratrackClone, "control", new char[] { ':' }, new char[] { '%' });
                    AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";


                    string lower = basecameratrackClone.ToLower();
                    // After lowercasing, "a=rtpmap:97 MPEG4-GENERIC/16000" gives "mpeg4-generic",
                    // which is the text between the space and '/'.
                    string configAudioTrack = ConfigParser.ExtractValue(lower, "rtpmap", new char[] { ' ' }, new char[] { '/' });
                    

                    MemoryStream ms = new MemoryStream();
                    BinaryWriter binwriter = new BinaryWriter(ms);
                    string codec = string.Empty;
                    // The checks run in this order and the first match wins, so a name containing
                    // both "mpeg" and "726" is treated as MPEG-4.
                    if (configAudioTrack.Contains("mpeg"))
                    {
                        codec = EncodingFormats.MPEG4_GENERIC.ToString();

                        string mode = ConfigParser.ExtractValue(lower, "mode", new char[] { ';' }, new char[] { '%' });
                        // The config layout is a 4-byte little-endian length (the codec name's
                        // character count), then the name in UTF-8, then for MPEG-4 and G.726 only
                        // an extra string with no length prefix that runs to the end of the blob.
                        binwriter.Write(codec.Length);
                        binwriter.Write(Encoding.UTF8.GetBytes(codec));
                        binwriter.Write(Encoding.UTF8.GetBytes(mode));
                    }
                    else if (configAudioTrack.Contains("726"))
                    {
                        codec = EncodingFormats.G726.ToString();

                        // For "g726-32/8000", the text between '-' and '/' is "32".
                        string bitRate = ConfigParser.ExtractValue(lower, "726", new char[] { '-' }, new char[] { '/' });
                        binwriter.Write(codec.Length);
                        binwriter.Write(Encoding.UTF8.GetBytes(codec));
                        binwriter.Write(Encoding.UTF8.GetBytes(bitRate));
                    }
                    else if (configAudioTrack.Contains("amr"))
                    {
                        codec = EncodingFormats.AMR.ToString();

                        binwriter.Write(codec.Length);
                        binwriter.Write(Encoding.UTF8.GetBytes(codec));
                    }
                    else if (configAudioTrack.Contains("pcma"))
                    {
                        codec = EncodingFormats.PCM_ALAW.ToString();

                        binwriter.Write(codec.Length);
                        binwriter.Write(Encoding.UTF8.GetBytes(codec));
                    }
                    else if (configAudioTrack.Contains("pcmu"))
                    {
                        codec = EncodingFormats.PCM_ULAW.ToString();

                        binwriter.Write(codec.Length);
                        binwriter.Write(Encoding.UTF8.GetBytes(codec));
                    }
                    else
                    {
                        // An unrecognised codec is logged and written as None, yet HasAudio is
                        // still set to true below, because a payload type was found.
                        Logger.Error("LtvGorizont не поддерживает тип кодека " + configAudioTrack);
                        codec = EncodingFormats.None.ToString();

                        binwriter.Write(codec.Length);
                        binwriter.Write(Encoding.UTF8.GetBytes(codec));
                    }

                    //Записать информацию для декодера
                    AudioConfigBytes = new byte[ms.Length];
                    // The writer has written straight into ms, so rewinding and reading back
                    // ms.Length bytes copies the whole config into AudioConfigBytes.
                    ms.Seek(0, SeekOrigin.Begin);
                    ms.Read(AudioConfigBytes, 0, (int)ms.Length);

                    binwriter.Close();
                    ms.Close();


                    StreamFlags.HasAudio = true;
                }
                else
                {
                    StreamFlags.HasAudio = false;
                    Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }

                
            }
            else
            {
                StreamFlags.HasAudio = false;
                Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
           
        }
        
        
        //metadata
        if (RequestedStreamType == NetworkStreamType.MetadataOnly ||
            RequestedStreamType == NetworkStreamType.VideoAndMetadata ||
            RequestedStreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            // The metadata section is taken as the next m= line after the audio one within the
            // current working text. That working text is the audio-narrowed copy when audio was
            // parsed, and otherwise the video-narrowed or CR/LF-replaced text.
            reg = new Regex(@"m\s?=\s?audio");
            match = reg.Match(basecameratrackClone);
            basecameratrackClone = ConfigParser.ExtractValue(basecameratrackClone, match.Value, new char[] { ' ' }, new char[] { });
            basecameratrackClone = ConfigParser.ExtractValue(basecameratrackClone, "m=", new char[] { ' ' }, new char[] { });

            metadata = ConfigParser.ExtractValue(basecameratrackClone, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });

            if (!string.IsNullOrEmpty(metadata))
            {
                MetadataPayloadType = int.Parse(metadata);

                if (IncludeTrackId)
                {
                    // Unlike video and audio, metadata has no fallback form when nothing follows
                    // "trac".
                    MetadataTrackId = "track" + ConfigParser.ExtractValue(basecameratrackClone, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                }

                //не обязательно должен идти первым
                //он может требоваться для SETUP-сообщения
                MetadataControlUrl = ConfigParser.ExtractValue(basecameratrackClone, "control", new char[] { ':' }, new char[] { '%' });
                MetadataControlUrl = MetadataControlUrl.Contains("rtsp") ? MetadataControlUrl : "";

                StreamFlags.HasMetadata = true;
            }
            else
            {
                StreamFlags.HasMetadata = false;
                Logger.Warn("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }


        // Clears any audio or metadata flag left over from earlier state, so a video-only request
        // can only map to VideoOnly or to no change.
        if (RequestedStreamType == NetworkStreamType.VideoOnly)
        {
            StreamFlags.HasAudio = false;
            StreamFlags.HasMetadata = false;
        }

        // When no flag is set, or when only audio and metadata are set, none of the branches below
        // applies and DetectedStreamType keeps its previous value.
        if (StreamFlags.HasVideo && StreamFlags.HasAudio && StreamFlags.HasMetadata)
        {
            DetectedStreamType = NetworkStreamType.VideoaAndAudioAndMetadata;
        }
        else if (StreamFlags.HasVideo && StreamFlags.HasAudio && !StreamFlags.HasMetadata)
        {
            DetectedStreamType = NetworkStreamType.VideoAndAudio;
        }
        else if (StreamFlags.HasVideo && !StreamFlags.HasAudio && StreamFlags.HasMetadata)
        {
            DetectedStreamType = NetworkStreamType.VideoAndMetadata;
        }
        else if (StreamFlags.HasVideo && !StreamFlags.HasAudio && !StreamFlags.HasMetadata)
        {
            DetectedStreamType = NetworkStreamType.VideoOnly;
        }
        else if (!StreamFlags.HasVideo && !StreamFlags.HasAudio && StreamFlags.HasMetadata)
        {
            DetectedStreamType = NetworkStreamType.MetadataOnly;
        }
        else if (!StreamFlags.HasVideo && StreamFlags.HasAudio && !StreamFlags.HasMetadata)
        {
            DetectedStreamType = NetworkStreamType.AudioOnly;
        }


        // Missing audio or metadata sections are only logged with a warning, so every path that
        // reaches this line reports success.
        return true;
    }

  
   
}
