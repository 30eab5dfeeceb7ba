/*
 * Reads the text of RTSP replies into the base parser's properties. CheckCredentials walks an SDP
 * body in order, from video to audio to metadata, and narrows the working text at each media
 * section, so the order of its steps decides which section later lookups see. It also builds a
 * binary decoder description for audio and ends by deriving SecondaryStreamType from the Context
 * flags. SendRequest, ReadResponse and Reconnect read Transport-style values from a reply: first
 * the interleaved pair, with client_port as the fallback, then client_port and server_port, which
 * go into separate properties. Each method returns false only when a required value is missing.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MideDor.DevCon.GallaDor.Basic.RTP.Core;

public class RtspResponseParser2 : RtspResponseParser
{
    public RtspResponseParser2() { }
    
    public override bool CheckCredentials(string b, bool c)
    {
        // Clone on a string returns the same instance, and Replace returns a new string, so the
        // caller's b is never changed.
        string cntnt = (string)b.Clone();
        // CR and LF both become '%', so '%' in the end-character lists below stands for "end of
        // line". A CRLF pair becomes "%%".
        cntnt = cntnt.Replace("\r", "%");
        cntnt = cntnt.Replace("\n", "%");
        string tempStr, audio, metadata;
        // ServerVersion is only overwritten when the trimmed Content-Base value is non-empty, so
        // an earlier value survives a reply without that header.
        string contentBase = FieldParser.GetFieldValue(cntnt, "Content-Base", new[] { ':', ' ' }, new[] { '%' }).Trim();
        if (!string.IsNullOrEmpty(contentBase))
        {
            ServerVersion = contentBase;
        }
        // Проверяем содержит ли SDP-сообщение информацию о видеопотоке
        Regex yukon = new Regex(@"m\s?=\s?video");
        Match korando = yukon.Match(cntnt);
        // From here on, cntnt holds what GetFieldValue returns for the matched video media key.
        // Later lookups search that narrowed text and not the whole message.
        cntnt = FieldParser.GetFieldValue(cntnt, korando.Value, new[] { ' ' }, new char[0]);
        ServerName = FieldParser.GetFieldValue(cntnt, "0", new[] { ' ' }, new[] { ' ' });
        // The payload type is read after "RTP/AVP" and ends at '%', '?' or a space. int.Parse
        // throws if that text is not a number.
        tempStr = FieldParser.GetFieldValue(cntnt, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
        if (!string.IsNullOrEmpty(tempStr))
        {
            VideoPayloadType = int.Parse(tempStr);
        }
        else
        {
            // Returning here happens before Context.Reset, so Context keeps its earlier flags, but
            // ServerVersion and ServerName have already been assigned.
            return false;
        }
        
        if (UseTrackIds)
        {            
            // If nothing follows "trac", StreamPath is exactly "track", and the check below then
            // falls back to the "videoID=" form.
            StreamPath = "track" + FieldParser.GetFieldValue(cntnt, "trac", new[] { 'k' }, new[] { '%', '?' });
            if (StreamPath == "track")
            {
                StreamPath = "videoID=" + FieldParser.GetFieldValue(cntnt, "videoID", new[] { '=' }, new[] { '%', '?' });
            }
        }
        string control = FieldParser.GetFieldValue(cntnt, "control", new[] { ':' }, new[] { '%' });
        // A control value is kept only if it contains "rtsp". Otherwise ApiVersion becomes empty,
        // never null.
        this.ApiVersion = control.Contains("rtsp") ? control : "";
        
        // The reset clears flags from a previous reply before this one sets them, so the stream
        // mode below reflects only the current SDP.
        Context.Reset();
        Context.HasVideo = true;
        // Проверяем необходимо ли читать видео и аудио в поток и нужно ли вытаскивать из потоков доп. информацию
        if (this.PrimaryStreamType == NetworkStreamType.AudioOnly || this.PrimaryStreamType == NetworkStreamType.VideoAndAudio || this.PrimaryStreamType == NetworkStreamType.VideoaAndAudioAndMetadata) 
        {
            // Проверяем содержит ли sdp-сообщение данные для аудио-декодера
            yukon = new Regex(@"m\s?=\s?audio");
            // This search runs on the text already narrowed past the video section, so it finds an
            // audio section that follows the video one.
            korando = yukon.Match(cntnt);
            if (!string.IsNullOrEmpty(korando.Value))
            {
                // The text is narrowed a second time here, so the metadata block further down
                // starts searching after the audio media key.
                cntnt = FieldParser.GetFieldValue(cntnt, korando.Value, new[] { ' ' }, new char[0]);
                audio = FieldParser.GetFieldValue(cntnt, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(audio))
                {
                    AudioPayloadType = int.Parse(audio);
                    if (UseTrackIds)
                    {
                        StreamUrl = "track" + FieldParser.GetFieldValue(cntnt, "trac", new[] { 'k' }, new[] { '%', '?' });
                        if (StreamUrl == "track")
                        {
                            StreamUrl = "audioID=" + FieldParser.GetFieldValue(cntnt, "audioID", new[] { '=' }, new[] { '%', '?' });
                        }
                    }
                    this.ProxyAddress = FieldParser.GetFieldValue(cntnt, "control", new[] { ':' }, new[] { '%' });
                    this.ProxyAddress = this.ProxyAddress.Contains("rtsp") ? this.ProxyAddress : "";

                    // The lowercased copy is used only for codec detection. cntnt keeps its case
                    // for the track and control lookups.
                    string cntntLower = cntnt.ToLower();
                    string codecName = FieldParser.GetFieldValue(cntntLower, "rtpmap", new[] { ' ' }, new[] { '/' });
                    System.IO.MemoryStream ms = new System.IO.MemoryStream();
                    // RawPayload layout: a 4-byte little-endian int with the length of the format
                    // name, then that name as UTF-8, then, for AAC and G726 only, the extra text
                    // with no length prefix. For example, G726 with rate text "32" gives 4, then
                    // "G726", then "32".
                    System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms);
                    // Определяем формат аудиопотока и создаем версию конфигурации аудиодекодера
                    string audioTemp = string.Empty;
                    // The branches are tested in order and the first substring that matches wins,
                    // so a codec name containing both "mpeg" and "726" is treated as AAC.
                    if (codecName.Contains("mpeg"))
                    {
                        audioTemp = (Basic.Deprecated.EncodingFormats.AAC).ToString();
                        string mode = FieldParser.GetFieldValue(cntntLower, "mode", new[] { ';' }, new[] { '%' });
                        bw.Write(audioTemp.Length);
                        bw.Write(Encoding.UTF8.GetBytes(audioTemp));
                        bw.Write(Encoding.UTF8.GetBytes(mode));
                    }
                    else if (codecName.Contains("726"))
                    {
                        audioTemp = (Basic.Deprecated.EncodingFormats.G726).ToString();
                        // The rate text is taken after the '-' that follows "726" and ends at '/'.
                        // It is written raw after the format name.
                        string rate = FieldParser.GetFieldValue(cntntLower, "726", new[] { '-' }, new[] { '/' });
                        bw.Write(audioTemp.Length);
                        bw.Write(Encoding.UTF8.GetBytes(audioTemp));
                        bw.Write(Encoding.UTF8.GetBytes(rate));
                    }
                    else if (codecName.Contains("amr"))
                    {
                        audioTemp = (Basic.Deprecated.EncodingFormats.AMR_NB).ToString();
                        bw.Write(audioTemp.Length);
                        bw.Write(Encoding.UTF8.GetBytes(audioTemp));
                    }
                    else if (codecName.Contains("g7231"))
                    {
                        audioTemp = (Basic.Deprecated.EncodingFormats.G723_1).ToString();
                        bw.Write(audioTemp.Length);
                        bw.Write(Encoding.UTF8.GetBytes(audioTemp));
                    }
                    else if (codecName.Contains("pcma"))
                    {
                        audioTemp = (Basic.Deprecated.EncodingFormats.G711_ALaw).ToString();
                        bw.Write(audioTemp.Length);
                        bw.Write(Encoding.UTF8.GetBytes(audioTemp));
                    }
                    else if (codecName.Contains("pcmu"))
                    {
                        audioTemp = (Basic.Deprecated.EncodingFormats.G711_uLaw).ToString();
                        bw.Write(audioTemp.Length);
                        bw.Write(Encoding.UTF8.GetBytes(audioTemp));
                    }
                    else
                    {
                        // An unrecognised codec is logged, and the payload still carries a format
                        // name (Unknown), so consumers always get a length and a name.
                        Logger.Log("Macroscop не поддерживает тип кодека " + codecName);
                        audioTemp = (Basic.Deprecated.EncodingFormats.Unknown).ToString();
                        bw.Write(audioTemp.Length);
                        bw.Write(Encoding.UTF8.GetBytes(audioTemp));
                    }
                    this.RawPayload = new byte[(int)ms.Length];
                    // The writer leaves the stream position at the end, so the stream has to be
                    // rewound before its bytes are copied out.
                    ms.Seek(0, System.IO.SeekOrigin.Begin);
                    ms.Read(this.RawPayload, 0, (int)ms.Length);
                    bw.Close();
                    ms.Close();
                    // Audio counts as present only when an audio payload type was parsed. A
                    // missing section or a missing type both set the flag false and log the same
                    // error.
                    Context.HasAudio = true;
                }
                else
                {
                    Context.HasAudio = false;
                    Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }
            else
            {
                Context.HasAudio = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        // Проверяем содержит ли sdp-сообщение информацию для  метадаты, потому что может не содержать для метадаты если выбираем один видеопоток
        if (this.PrimaryStreamType == NetworkStreamType.MetadataOnly || this.PrimaryStreamType == NetworkStreamType.VideoAndMetadata || this.PrimaryStreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            // Проверяем содержит ли sdp-сообщение информацию для метадаты
            yukon = new Regex(@"m\s?=\s?audio");
            // The audio pattern is used on purpose. The code skips past the audio media key and
            // then past the next "m=", so metadata is expected in the media section after audio.
            korando = yukon.Match(cntnt);
            // Если метадата, то пропускаю слово audio
            cntnt = FieldParser.GetFieldValue(cntnt, korando.Value, new[] { ' ' }, new char[0]);
            cntnt = FieldParser.GetFieldValue(cntnt, "m=", new[] { ' ' }, new char[0]);
            metadata = FieldParser.GetFieldValue(cntnt, "RTP/AVP", new[] { ' ' }, new[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(metadata))
            {
                MetadataPayloadType = int.Parse(metadata);
                if (UseTrackIds)
                {
                    // Unlike video and audio, metadata has no fallback form when nothing follows
                    // "trac", so SessionToken can end up as just "track".
                    SessionToken = "track" + FieldParser.GetFieldValue(cntnt, "trac", new[] { 'k' }, new[] { '%', '?' });
                }
                this.ProxyUser = FieldParser.GetFieldValue(cntnt, "control", new[] { ':' }, new[] { '%' });
                this.ProxyUser = this.ProxyUser.Contains("rtsp") ? this.ProxyUser : "";
                Context.HasMetadata = true;
            }
            else
            {
                Context.HasMetadata = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }
        // Проверяем режим демонстрации потоков
        if (this.PrimaryStreamType == NetworkStreamType.VideoOnly)
        {
            // Both flags are forced off here because neither optional block runs in VideoOnly
            // mode, so their values would otherwise depend on what Context.Reset leaves.
            Context.HasAudio = false;
            Context.HasMetadata = false;
        }
        // Режимы демонстрации данных
        if (Context.HasVideo && Context.HasAudio && Context.HasMetadata)
        {
            // With HasVideo set true above, the result follows HasAudio and HasMetadata. For
            // example, audio parsed with no metadata gives VideoAndAudio. A combination no branch
            // covers leaves SecondaryStreamType unchanged.
            SecondaryStreamType = NetworkStreamType.VideoaAndAudioAndMetadata;
        } else if (Context.HasVideo && Context.HasAudio && !Context.HasMetadata)
        {
            SecondaryStreamType = NetworkStreamType.VideoAndAudio;
        } else if (Context.HasVideo && !Context.HasAudio && Context.HasMetadata)
        {
            SecondaryStreamType = NetworkStreamType.VideoAndMetadata;
        } else if (Context.HasVideo && !Context.HasAudio && !Context.HasMetadata)
        {
            SecondaryStreamType = NetworkStreamType.VideoOnly;
        } else if (!Context.HasVideo && !Context.HasAudio && Context.HasMetadata)
        {
            SecondaryStreamType = NetworkStreamType.MetadataOnly;
        } else if (!Context.HasVideo && Context.HasAudio && !Context.HasMetadata)
        {
            SecondaryStreamType = NetworkStreamType.AudioOnly;
        }
        // The method succeeds even without audio or metadata. Only a missing video payload type
        // makes it fail.
        return true;
    }

    public override bool SendRequest(string b, bool c)
    {
        // Without a timeout value, ChannelIndex defaults to 15. Otherwise the text must parse as
        // an int.
        string timeoutStr = FieldParser.GetFieldValue(b, "timeout", new[] { '=' }, new char[0]);
        if (String.IsNullOrEmpty(timeoutStr))
        {
            ChannelIndex = 15;
        }
        else
        {
            ChannelIndex = int.Parse(timeoutStr);
        }
        
        // The Session value ends at ';' or at a line break. Without it the method fails, before
        // Host or UserName are touched.
        CameraModel = FieldParser.GetFieldValue(b, "Session", new[] { ':' }, new[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(CameraModel))
        {
            return false;
        }

        // The first number of the interleaved pair is preferred, and client_port is used only when
        // interleaved is absent. The second number below follows the same order.
        Host = FieldParser.GetFieldValue(b, "interleaved", new[] { '=' }, new[] { '-' });
        if (String.IsNullOrEmpty(Host))
        {
            Host = FieldParser.GetFieldValue(b, "client_port", new[] { '=' }, new[] { '-' });
            if (String.IsNullOrEmpty(Host))
            {
                return false;
            }
        }
        UserName = FieldParser.GetFieldValue(b, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(UserName))
        {
            UserName = FieldParser.GetFieldValue(b, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(UserName))
            {
                return false;
            }
        }

        // client_port and server_port are read again on their own, whatever source filled Host.
        // Any pair that is absent leaves the earlier values of its properties as they were.
        string temp = FieldParser.GetFieldValue(b, "client_port", new[] { '=' }, new[] { '-' });
        if (!string.IsNullOrEmpty(temp))
        {
            ClientRtpPort = int.Parse(temp);
        }
        temp = FieldParser.GetFieldValue(b, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(temp))
        {
            ReadTimeout = int.Parse(temp);
        }
        temp = FieldParser.GetFieldValue(b, "server_port", new[] { '=' }, new[] { '-' });
        if (!string.IsNullOrEmpty(temp))
        {
            FrameWidth = int.Parse(temp);
        }
        temp = FieldParser.GetFieldValue(b, "server_port", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (!string.IsNullOrEmpty(temp))
        {
            FrameHeight = int.Parse(temp);
        }
       
        return true;
    }

    /// <summary>
    /// Follows the same steps as SendRequest without the timeout and Session checks: it fails only
    /// when neither interleaved nor client_port gives both numbers, and fills the port properties
    /// when they are present.
    /// </summary>
    public override bool ReadResponse(string b, bool c)
    {
        Cookie = FieldParser.GetFieldValue(b, "interleaved", new[] { '=' }, new[] { '-' });
        if (String.IsNullOrEmpty(Cookie))
        {
            Cookie = FieldParser.GetFieldValue(b, "client_port", new[] { '=' }, new[] { '-' });
            if (String.IsNullOrEmpty(Cookie))
            {
                return false;
            }
        }
        Nonce = FieldParser.GetFieldValue(b, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(Nonce))
        {
            Nonce = FieldParser.GetFieldValue(b, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(Nonce))
            {
                return false;
            }
        }

        string temp = FieldParser.GetFieldValue(b, "client_port", new[] { '=' }, new[] { '-' });
        if (!string.IsNullOrEmpty(temp))
        {
            Bitrate = int.Parse(temp);
        }
        temp = FieldParser.GetFieldValue(b, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
       
        if (!string.IsNullOrEmpty(temp))
        {
            FrameRate = int.Parse(temp);
        }
        temp = FieldParser.GetFieldValue(b, "server_port", new[] { '=' }, new[] { '-' });
       
        if (!string.IsNullOrEmpty(temp))
        {
            GopLength = int.Parse(temp);
        }
        temp = FieldParser.GetFieldValue(b, "server_port", new[] { '-' }, new[] { ';', '\n', '\r' });
       
        if (!string.IsNullOrEmpty(temp))
        {
            ChannelCount = int.Parse(temp);
        }

        return true;
    }

    /// <summary>
    /// Reads only the two numbers of the interleaved or client_port pair, failing if either is
    /// missing. No port properties are touched.
    /// </summary>
    public override bool Reconnect(string b, bool c)
    {
        Realm = FieldParser.GetFieldValue(b, "interleaved", new[] { '=' }, new[] { '-' });
        if (String.IsNullOrEmpty(Realm))
        {
            Realm = FieldParser.GetFieldValue(b, "client_port", new[] { '=' }, new[] { '-' });
            if (String.IsNullOrEmpty(Realm))
            {
                return false;
            }
        }
        Vendor = FieldParser.GetFieldValue(b, "interleaved", new[] { '-' }, new[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(Vendor))
        {
            Vendor = FieldParser.GetFieldValue(b, "client_port", new[] { '-' }, new[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(Vendor))
            {
                return false;
            }
        }

        return true;
    }
}
