using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using System.Timers;
using System.IO;
using System.Security.Cryptography;

using System.ServiceModel;
using System.ServiceModel.Discovery;


using Basic.Deprecated;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

/// <summary>
/// Fills the session fields of RtspParserBase4 from a streaming server's text replies: first the
/// session description, then one setup reply per track. Each Parse method returns false when a
/// required value is missing.
/// </summary>
public class RtspSdpParser4 : RtspParserBase4
{
    public byte[] ConfigBytes;

    //Метод, конструирующий данные сессии из ответа на описание(информация из этой команды
    //нужна при аутентификации
    public override bool ParseSessionDescription(String Message, bool TransportIsUdp)
    {
        // Line ends become '%' so every single-line value (Content-Base, control, config, payload)
        // can use '%' as its end delimiter. A CRLF pair becomes "%%".
        string sdp = (string)Message.Clone();

        //Клонируем и заменяем все \r и \n на %
        sdp = sdp.Replace("\r", "%");
        sdp = sdp.Replace("\n", "%");
        string strMediaType, strPayload;
        //ищем информацию
        string contbase = ConfigParser.ExtractValue(sdp, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' }).Trim();
        if (!string.IsNullOrEmpty(contbase))
        {
            //Эта информация нужна для сборки пути
            this.ContentBaseUrl = contbase;
        }

        //И сразу концентрируем внимание на информации о видеоканале
        Regex MediaRegEx = new Regex(@"m\s?=\s?video");
        Match MediaMatch = MediaRegEx.Match(sdp);

        // sdp is replaced by what ExtractValue returns for the video media line. Every later
        // search in this method, including audio and metadata, runs on this reduced text or on
        // further reductions of it.
        sdp = ConfigParser.ExtractValue(sdp, MediaMatch.Value, new char[] { ' ' }, new char[0]);

        //А также концентрируем внимание на информации о RTP 
        this.VideoPayloadTypeText = ConfigParser.ExtractValue(sdp, "0", new char[] { ' ' }, new char[] { ' ' });

        // The payload number follows "RTP/AVP". For example, "m=video 0 RTP/AVP 96%" gives 96.
        // int.Parse throws on a non-numeric value rather than returning false.
        strMediaType = ConfigParser.ExtractValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        if (!string.IsNullOrEmpty(strMediaType))
        {
            this.VideoPayloadType = int.Parse(strMediaType);
        }
        else
        {
            // Video is mandatory. Without its payload number the description is rejected, and
            // audio and metadata are never examined.
            return false;
        }

        //Если указано, что сессии будут иметь treck ID, то ищем их
        if (this.IncludeTrackIds)
        {
            // The key stops before the 'k' and 'k' is the start delimiter, so "track" is put back
            // in front to rebuild the whole identifier.
            this.VideoTrackId = "track" + ConfigParser.ExtractValue(sdp, @"trac", new char[] { 'k' }, new char[] { '%', '?' });

        }


        //Ищем суффикс	
        this.VideoControlUrl = ConfigParser.ExtractValue(sdp, @"control", new char[] { ':' }, new char[] { '%' });
        //Проверим
        this.VideoControlUrl = VideoControlUrl.Contains("rtsp") ? VideoControlUrl : "";
        //Если нужно, то получаем информацию	
        if (this.ParseConfigEnabled)
        {
            // With ParseConfigEnabled set, a video section that has no config value rejects the
            // whole description.
            string config = ConfigParser.ExtractValue(sdp, "config", new char[] { '=' }, new char[] { ';', '%', '.', ',', ' ', '\t' });
            if (config == string.Empty)
            {
                return false;
            }

            // Upper-casing lets lowercase hex digits match the 'A' to 'F' cases.
            config = config.ToUpper();

            // One nibble per character. Any character outside 0-9 and A-F leaves its entry at 0.
            byte[] hexchars = new Byte[config.Length];
            for (int k = 0; k < config.Length; k++)
            {
                switch (config.Substring(k, 1))
                {
                    case "0":
                        hexchars[k] = (byte)0; break;
                    case "1":
                        hexchars[k] = (byte)1; break;
                    case "2":
                        hexchars[k] = (byte)2; break;
                    case "3":
                        hexchars[k] = (byte)3; break;
                    case "4":
                        hexchars[k] = (byte)4; break;
                    case "5":
                        hexchars[k] = (byte)5; break;
                    case "6":
                        hexchars[k] = (byte)6; break;
                    case "7":
                        hexchars[k] = (byte)7; break;
                    case "8":
                        hexchars[k] = (byte)8; break;
                    case "9":
                        hexchars[k] = (byte)9; break;
                    case "A":
                        hexchars[k] = (byte)10; break;
                    case "B":
                        hexchars[k] = (byte)11; break;
                    case "C":
                        hexchars[k] = (byte)12; break;
                    case "D":
                        hexchars[k] = (byte)13; break;
                    case "E":
                        hexchars[k] = (byte)14; break;
                    case "F":
                        hexchars[k] = (byte)15; break;
                }
            }

            // The buffer is never shorter than 29 bytes. Short configs are padded with zeros, and
            // an odd trailing digit is dropped. For example, "1a2b" gives 0x1A, 0x2B and then 27
            // zero bytes, while 80 digits give 40 bytes.
            byte[] outConfigBytes = new byte[Math.Max(29, (int)(hexchars.Length / 2))];

            // The bound always equals the number of digit pairs, because the buffer holds at least
            // that many bytes.
            for (int i = 0; i < Math.Min((int)hexchars.Length / 2, outConfigBytes.Length); i++)
            {
                // High nibble times 16 plus low nibble, so "A3" gives 10*16+3 = 163.
                outConfigBytes[i] = (byte)((hexchars[i * 2]) * 16 + (hexchars[i * 2 + 1]));

            }
            this.ConfigBytes = outConfigBytes;
        }

        // This runs before the audio and metadata sections, so anything it changes cannot override
        // the flags they set below.
        Capabilities.Reset();

        //Теперь работаем с аудиосессией
        //Проверяем, нужна ли аудиосессия
        if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio
            || RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            MediaRegEx = new Regex(@"m\s?=\s?audio");
            MediaMatch = MediaRegEx.Match(sdp);
            // A missing audio media line switches audio off rather than failing. The method still
            // returns true.
            if (!string.IsNullOrEmpty(MediaMatch.Value))
            {
                // From here on sdp starts at the audio media line, and the metadata search below
                // sees only that text.
                sdp = ConfigParser.ExtractValue(sdp, MediaMatch.Value, new char[] { ' ' }, new char[0]);
                strMediaType = ConfigParser.ExtractValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(strMediaType))
                {
                    this.AudioPayloadType = int.Parse(strMediaType);
                    //Если указано, что сессии будут иметь treck ID, то ищем их
                    if (this.IncludeTrackIds)
                    {
                        this.AudioTrackId = "track" + ConfigParser.ExtractValue(sdp, @"trac", new char[] { 'k' }, new char[] { '%', '?' });

                    }
                    //Ищем суффикс	
                    this.AudioControlUrl = ConfigParser.ExtractValue(sdp, @"control", new char[] { ':' }, new char[] { '%' });
                    //Проверим
                    this.AudioControlUrl = AudioControlUrl.Contains("rtsp") ? AudioControlUrl : "";

                    //Извлекаем информацию для аудиодекодера
                    string lowerSdp = sdp.ToLower();
                    // The codec name lies between the space after the rtpmap payload number and
                    // the '/'. For example, "rtpmap:97 mpeg4-generic/16000" gives "mpeg4-generic",
                    // which is matched in lowercase below.
                    string strCodecName = ConfigParser.ExtractValue(lowerSdp, "rtpmap", new char[] { ' ' }, new char[] { '/' });

                    // AudioConfigBytes layout: a 4-byte little-endian int holding the decoder
                    // name's character count, then the name in UTF-8. For AAC the mode text
                    // follows, and for G.726 the bit-rate text. That extra text has no length
                    // prefix, so a reader takes the remainder of the buffer.
                    System.IO.MemoryStream audio_stream_info = new System.IO.MemoryStream();
                    System.IO.BinaryWriter writer = new System.IO.BinaryWriter(audio_stream_info);
                    string audioDecoder = string.Empty;
                    if (strCodecName.Contains("mpeg"))
                    {
                        //Это AAC
                        audioDecoder = EncodingFormats.MPEG4Audio.ToString();
                        string audiomod = ConfigParser.ExtractValue(lowerSdp, @"mode", new char[] { ';' }, new char[] { '%' });
                        writer.Write(audioDecoder.Length);
                        writer.Write(Encoding.UTF8.GetBytes(audioDecoder));
                        writer.Write(Encoding.UTF8.GetBytes(audiomod));
                    }
                    else if (strCodecName.Contains("726"))
                    {
                        //Это G.726
                        audioDecoder = EncodingFormats.G726.ToString();
                        // For example, "g726-32/8000" gives "32".
                        string g72x = ConfigParser.ExtractValue(lowerSdp, @"726", new char[] { '-' }, new char[] { '/' });
                        writer.Write(audioDecoder.Length);
                        writer.Write(Encoding.UTF8.GetBytes(audioDecoder));
                        writer.Write(Encoding.UTF8.GetBytes(g72x));
                    }
                    else if (strCodecName.Contains("amr"))
                    {
                        //Это AMR-NB
                        audioDecoder = EncodingFormats.AMRNBaudio.ToString();
                        writer.Write(audioDecoder.Length);
                        writer.Write(Encoding.UTF8.GetBytes(audioDecoder));
                    }
                    else
                    {
                        //Это либо G.711а, либо G.711u.
                        audioDecoder = EncodingFormats.G711u.ToString(); //Информация в буфер записывается одинаково
                        // Any other codec name, including an empty one, lands here and is recorded
                        // as G711u with no extra data.
                        writer.Write(audioDecoder.Length);
                        writer.Write(Encoding.UTF8.GetBytes(audioDecoder));
                    }

                    this.AudioConfigBytes = new byte[audio_stream_info.Length];
                    audio_stream_info.Seek(0, System.IO.SeekOrigin.Begin);
                    audio_stream_info.Read(this.AudioConfigBytes, 0, (int)audio_stream_info.Length);
                    writer.Close();
                    audio_stream_info.Close();


                    Capabilities.HasAudio = true;
                }
                else
                {
                    Capabilities.HasAudio = false;
                    Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }
            else
            {
                Capabilities.HasAudio = false;
                Logger.Warn("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }


        //Теперь работаем с метадатой
        //Проверяем, нужна ли метадата
        if (RequestedStreamType == RtspStreamType.MetadataOnly || RequestedStreamType == RtspStreamType.VideoAndMetadata
            || RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            MediaRegEx = new Regex(@"m\s?=\s?audio");
            MediaMatch = MediaRegEx.Match(sdp);
            sdp = ConfigParser.ExtractValue(sdp, MediaMatch.Value, new char[] { ' ' }, new char[0]);

            sdp = ConfigParser.ExtractValue(sdp, "m=", new char[] { ' ' }, new char[0]);
            strPayload = ConfigParser.ExtractValue(sdp, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            // Metadata counts as present only when a payload number follows "RTP/AVP". Otherwise
            // the flag is cleared and the method still succeeds.
            if (!string.IsNullOrEmpty(strPayload))
            {
                this.MetadataPayloadType = int.Parse(strPayload);
                //Если указано, что сессии будут иметь treck ID, то ищем их
                if (this.IncludeTrackIds)
                {
                    this.MetadataTrackId = "track" + ConfigParser.ExtractValue(sdp, @"trac", new char[] { 'k' }, new char[] { '%', '?' });

                }
                //Ищем суффикс	
                this.MetadataControlUrl = ConfigParser.ExtractValue(sdp, @"control", new char[] { ':' }, new char[] { '%' });
                //Проверим
                this.MetadataControlUrl = MetadataControlUrl.Contains("rtsp") ? MetadataControlUrl : "";

                Capabilities.HasMetadata = true;
            }
            else
            {
                Capabilities.HasMetadata = false;
                Logger.Warn("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }

        //Проверим, не фиктивный ли это запрос (видеопоток - обязательный!)
        if (RequestedStreamType == RtspStreamType.VideoOnly)
        {
            // A video-only request skips the audio and metadata sections. The flags are therefore
            // cleared here instead of keeping whatever Reset or an earlier call left.
            Capabilities.HasAudio = false;
            Capabilities.HasMetadata = false;
        }
        //Теперь согласуем, какие данные мы запрашиваем
        //Переформатируем, какие данные мы запрашиваем
        if (Capabilities.HasMetadata && Capabilities.HasAudio)
        {
            // StreamType always includes video, whatever was requested. For example, an AudioOnly
            // request whose description has an audio line yields VideoAndAudio, and a full request
            // where only metadata was found yields VideoAndMetadata.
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

    /// <summary>
    /// Reads the video track's setup reply. The reply text decides between interleaved channels and
    /// client ports.
    /// </summary>
    public override bool ParseSetupResponse(string resp, bool TransportIsUdp)
    {
        //Настраивает видеопоток
        string timeout = ConfigParser.ExtractValue(resp, "timeout", new char[] { '=' }, new char[0]);

        if (string.IsNullOrEmpty(timeout))
        {
            // Used when the reply carries no timeout. The value is in seconds, as the header gives
            // it.
            SessionTimeout = 15; // Default
        }
        else
        {
            SessionTimeout = int.Parse(timeout);
        }

        // The id stops before ';', so a trailing ";timeout=60" is not part of it.
        SessionId = ConfigParser.ExtractValue(resp, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SessionId))
        {
            //В теории, такого быть не должно								
            return false;
        }


        //Если мы работаем с RTP, то анализируем ответ от сервера с учетом того, что протокол использует чересстрочную передачу
        //Поэтому терпимо относимся к отсутствию "interleaved" в ответе от сервера					
        RtpChannelText = ConfigParser.ExtractValue(resp, "interleaved", new char[] { '=' }, new char[] { '-' });
        // For "interleaved=0-1", RtpChannelText is "0" and RtcpChannelText is "1". Without
        // interleaved, "client_port=5000-5001" gives "5000" and "5001". These fields therefore
        // hold either channel numbers or port numbers, as text.
        if (string.IsNullOrEmpty(RtpChannelText))
        {
            //Если это так - повторяем попытку для 
            RtpChannelText = ConfigParser.ExtractValue(resp, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(RtpChannelText))
            {
                //В теории, такого быть не должно
                return false;
            }
        }


        // The RTCP half is required just like the RTP half. If either is missing, the reply is
        // rejected.
        RtcpChannelText = ConfigParser.ExtractValue(resp, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(RtcpChannelText))
        {
            //Если это так - повторяем попытку для 
            RtcpChannelText = ConfigParser.ExtractValue(resp, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(RtcpChannelText))
            {
                //В теории, такого быть не должно
                return false;
            }
        }

        //Дополнительно ищем информацию о порте, так как многие производители рекомендуют его использовать для UDP-авторизации	
        string sPortTemp = ConfigParser.ExtractValue(resp, "client_port", new char[] { '=' }, new char[] { '-' });
        //В теории, иногда эта информация может отсутствовать. Тогда просто не задаем порт							
        if (!string.IsNullOrEmpty(sPortTemp))
        {
            // Ports are optional. A missing one leaves the field as it was (0 on a new object),
            // and a non-numeric one makes int.Parse throw.
            ClientRtpPort = int.Parse(sPortTemp);
        }

        sPortTemp = ConfigParser.ExtractValue(resp, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(sPortTemp))
        {
            ClientRtcpPort = int.Parse(sPortTemp);
        }

        sPortTemp = ConfigParser.ExtractValue(resp, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(sPortTemp))
        {
            ServerRtpPort = int.Parse(sPortTemp);
        }

        sPortTemp = ConfigParser.ExtractValue(resp, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(sPortTemp))
        {
            ServerRtcpPort = int.Parse(sPortTemp);
        }

        return true;
    }



    /// <summary>
    /// Same rules as ParseSetupResponse, but this fills the Transport fields instead.
    /// </summary>
    public override bool ParseTransportPorts(string audioresp, bool TransportIsUdp)
    {
        TransportRtpChannel = ConfigParser.ExtractValue(audioresp, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(TransportRtpChannel))
        {
            //Если это так - повторяем попытку для 
            TransportRtpChannel = ConfigParser.ExtractValue(audioresp, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(TransportRtpChannel))
            {
                //В теории, такого быть не должно
                return false;
            }
        }


        TransportRtcpChannel = ConfigParser.ExtractValue(audioresp, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(TransportRtcpChannel))
        {
            //Если это так - повторяем попытку для 
            TransportRtcpChannel = ConfigParser.ExtractValue(audioresp, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(TransportRtcpChannel))
            {
                //В теории, такого быть не должно
                return false;
            }
        }

        //В теории, иногда эта информация может отсутствовать. Тогда просто не задаем порт
        string sPortTemp = ConfigParser.ExtractValue(audioresp, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(sPortTemp))
        {
            TransportClientRtpPort = int.Parse(sPortTemp);
        }

        sPortTemp = ConfigParser.ExtractValue(audioresp, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(sPortTemp))
        {
            TransportClientRtcpPort = int.Parse(sPortTemp);
        }

        sPortTemp = ConfigParser.ExtractValue(audioresp, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!string.IsNullOrEmpty(sPortTemp))
        {
            TransportServerRtpPort = int.Parse(sPortTemp);
        }

        sPortTemp = ConfigParser.ExtractValue(audioresp, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(sPortTemp))
        {
            TransportServerRtcpPort = int.Parse(sPortTemp);
        }

        return true;
    }

    /// <summary>
    /// Same channel rules, but this fills the Interleaved fields. Ports are not read here, and the
    /// client_port fallback again yields port numbers.
    /// </summary>
    public override bool ParseInterleavedChannels(string metadataresp, bool TransportIsUdp)
    {
        InterleavedRtpChannel = ConfigParser.ExtractValue(metadataresp, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(InterleavedRtpChannel))
        {
            //Если это так - повторяем попытку для 
            InterleavedRtpChannel = ConfigParser.ExtractValue(metadataresp, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(InterleavedRtpChannel))
            {
                //В теории, такого быть не должно
                return false;
            }
        }


        InterleavedRtcpChannel = ConfigParser.ExtractValue(metadataresp, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(InterleavedRtcpChannel))
        {
            //Если это так - повторяем попытку для 
            InterleavedRtcpChannel = ConfigParser.ExtractValue(metadataresp, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(InterleavedRtcpChannel))
            {
                //В теории, такого быть не должно
                return false;
            }
        }

        return true;
    }
}
