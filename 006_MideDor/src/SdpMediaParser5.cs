/*
 * Reads RTSP server replies into the inherited stream settings. TryLogin takes an SDP description
 * and finds the video media section. It reads that section's RTP payload type, track name and
 * control URL, then does the same for audio and metadata when TransportType asks for them. It also
 * builds a small codec header for audio and records which streams were found in Options and
 * FallbackTransportType. The other three methods read a Transport/Session reply, each storing the
 * channel or port pair and related numbers into different inherited properties. The methods share
 * state only through these base-class properties and return false when a required field is
 * missing.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System;
using System.Text.RegularExpressions;
using Basic.Deprecated;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;

public class SdpMediaParser5 : CameraStreamBase5
{
    /// <summary>
    /// Returns false only when the video section has no payload type after RTP/AVP; missing audio
    /// or metadata info is logged and the method still returns true. A non-numeric payload type
    /// makes Convert.ToInt32 throw instead.
    /// </summary>
    public override bool TryLogin(string answer, bool isJSON)
    {
        string newans = (string)answer.Clone();
        //Определяем RTP-порты, к которым будем получать видеопоток
        //не забываем, что мы в режиме совместимости
        newans = newans.Replace('\r', '%');
        // Both line-break characters become %, so the single terminator % ends a field at any line
        // end, whether the server sends CR, LF or both.
        newans = newans.Replace('\n', '%');
        string tempstr;
        string Strfind;

        // Content-Base replaces Location only when found; an empty result leaves the previous
        // Location in place.
        string basestr = StringHelper.GetFieldValue(newans, "Content-Base", new char[] { ':', ' ' }, new char[] { '%' });
        basestr = basestr.Trim();
        if (!String.IsNullOrEmpty(basestr))
        {
            Location = basestr;
        }

        // Allows optional whitespace around '=', so both m=video and m = video match.
        Regex regex = new Regex("m\\s?=\\s?video");
        Match match = regex.Match(newans);
        // newans is narrowed to the text following the video media line, so the lookups below hit
        // the video section's fields first.
        newans = StringHelper.GetFieldValue(newans, match.Value, new char[] { ' ' }, new char[] { });

        ServerName = StringHelper.GetFieldValue(newans, "0", new char[] { ' ' }, new char[] { ' ' });
        // For a line such as m=video 0 RTP/AVP 96 this is the 96, ending at a space, % or ?.
        tempstr = StringHelper.GetFieldValue(newans, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
        if (!String.IsNullOrEmpty(tempstr))
            PayloadTypeVideo = Convert.ToInt32(tempstr);
        else return false;
        // Track names are read only when UseTrackNames is set; otherwise Path keeps its previous
        // value.
        if (UseTrackNames)
        {
            // For a=control:track1 this gives track1; if nothing follows, Path stays the bare word
            // track and the videoID= form is tried instead.
            Path = "track" + StringHelper.GetFieldValue(newans, "trac", new char[] { 'k' }, new char[] { '%', '?' });
            //rtsp://server/controlx.cgi?req=media&videoid=x
            //возвращается необходимый параметр для имени track: rtsp://x.x.x.x/controlx.cgi?req=media&videoid=x/track0
            if (Path == "track")
            {
                Path = "videoID=" + StringHelper.GetFieldValue(newans, "videoID", new char[] { '=' }, new char[] { '%', '?' });
            }
        }

        Strfind = StringHelper.GetFieldValue(newans, "control", new char[] { ':' }, new char[] { '%' });
        // Only a control value containing rtsp is kept as a full URL; a relative control value
        // leaves UserAgent empty.
        UserAgent = Strfind.Contains("rtsp") ? Strfind : "";

        // Flags are cleared before this reply sets them, and video is marked present because the
        // method has already returned false if the video payload type was missing.
        Options.Reset();
        Options.HasVideo = true;

        // Audio is parsed only when the requested TransportType includes audio.
        if (TransportType == NetworkStreamType.AudioOnly || TransportType == NetworkStreamType.VideoAndAudio ||
            TransportType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            regex = new Regex("m\\s?=\\s?audio");
            match = regex.Match(newans);
            if (!String.IsNullOrEmpty(match.Value))
            {
                // Narrowing again to the audio section makes the RTP/AVP, track and control
                // lookups below read audio fields rather than video ones.
                newans = StringHelper.GetFieldValue(newans, match.Value, new char[] { ' ' }, new char[] { });
                string tempstr1 = StringHelper.GetFieldValue(newans, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
                if (!String.IsNullOrEmpty(tempstr1))
                {
                    PayloadTypeAudio = Convert.ToInt32(tempstr1);
                    if (UseTrackNames)
                    {
                        Query = "track" + StringHelper.GetFieldValue(newans, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                        if (Query == "track")
                        {
                            Query = "audioID=" + StringHelper.GetFieldValue(newans, "audioID", new char[] { '=' }, new char[] { '%', '?' });
                        }
                    }
                    // Referer keeps the audio control URL only when it contains rtsp, as for
                    // video.
                    Referer = StringHelper.GetFieldValue(newans, "control", new char[] { ':' }, new char[] { '%' });
                    Referer = Referer.Contains("rtsp") ? Referer : "";

                    // Lower-casing lets the codec tests match names such as PCMA or pcma alike;
                    // codec holds the rtpmap text up to the first /, which ends before the clock
                    // rate.
                    string ans = newans.ToLower();
                    string codec = StringHelper.GetFieldValue(ans, "rtpmap", new char[] { ' ' }, new char[] { '/' });
                    // KeyFrameHeader is built as a four-byte little-endian name length (a
                    // character count), the UTF-8 codec name, and for some codecs trailing
                    // parameter bytes with no length of their own.
                    MemoryStream ms = new MemoryStream();
                    BinaryWriter bw = new BinaryWriter(ms);
                    string codecName = string.Empty;
                    // The first substring that matches picks the codec, so the order of these
                    // tests decides which name wins when several could match.
                    if (codec.Contains("mpeg"))
                    {
                        codecName = EncodingFormats.MPEG4_GENERIC.ToString();
                        // For MPEG4 the fmtp text found after mode, up to the line-end marker %,
                        // is appended after the name.
                        string a = StringHelper.GetFieldValue(ans, "mode", new Char[] { ';' }, new Char[] { '%' });
                        bw.Write((int)codecName.Length);
                        bw.Write(Encoding.UTF8.GetBytes(codecName));
                        bw.Write(Encoding.UTF8.GetBytes(a));
                    }
                    else if (codec.Contains("726"))
                    {
                        codecName = EncodingFormats.G726_40.ToString();
                        // For G.726 the text between 726- and / is appended, such as the 40 in
                        // G726-40/8000.
                        string a = StringHelper.GetFieldValue(ans, "726", new Char[] { '-' }, new Char[] { '/' });
                        bw.Write((int)codecName.Length);
                        bw.Write(Encoding.UTF8.GetBytes(codecName));
                        bw.Write(Encoding.UTF8.GetBytes(a));
                    }
                    else if (codec.Contains("amr"))
                    {
                        codecName = EncodingFormats.AMR.ToString();
                        bw.Write((int)codecName.Length);
                        bw.Write(Encoding.UTF8.GetBytes(codecName));
                    }
                    else if (codec.Contains("g7231"))
                    {
                        codecName = EncodingFormats.G7231.ToString();
                        bw.Write((int)codecName.Length);
                        bw.Write(Encoding.UTF8.GetBytes(codecName));
                    }
                    else if (codec.Contains("pcma"))
                    {
                        codecName = EncodingFormats.PCMA.ToString();
                        bw.Write((int)codecName.Length);
                        bw.Write(Encoding.UTF8.GetBytes(codecName));
                    }
                    else if (codec.Contains("pcmu"))
                    {
                        codecName = EncodingFormats.PCMU.ToString();
                        bw.Write((int)codecName.Length);
                        bw.Write(Encoding.UTF8.GetBytes(codecName));
                    }
                    else
                    {
                        // Unknown codecs are logged but still produce a header with the Undefined
                        // name, so HasAudio is still set true below.
                        Logger.Log("Macroscop не поддерживает тип кодека " + codec);
                        codecName = EncodingFormats.Undefined.ToString();
                        bw.Write((int)codecName.Length);
                        bw.Write(Encoding.UTF8.GetBytes(codecName));
                    }
                    // The stream is rewound and copied into an array of its exact length; a
                    // four-character name with no extra bytes gives 4 + 4 = 8 bytes.
                    KeyFrameHeader = new byte[(int)ms.Length];
                    ms.Seek(0, SeekOrigin.Begin);
                    ms.Read(KeyFrameHeader, 0, (int)ms.Length);
                    bw.Close();
                    ms.Close();
                    Options.HasAudio = true;
                }
                else
                {
                    Options.HasAudio = false;
                    Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }
            else
            {
                Options.HasAudio = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        // Metadata is parsed only when TransportType requests it.
        if (TransportType == NetworkStreamType.MetadataOnly || TransportType == NetworkStreamType.VideoAndMetadata ||
            TransportType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            regex = new Regex("m\\s?=\\s?audio");
            match = regex.Match(newans);
            // Cutting to the audio line and then to the next m= after it takes the media section
            // that follows audio as the metadata section.
            newans = StringHelper.GetFieldValue(newans, match.Value, new char[] { ' ' }, new char[] { });
            newans = StringHelper.GetFieldValue(newans, "m=", new char[] { ' ' }, new char[] { });
            string tempdata = StringHelper.GetFieldValue(newans, "RTP/AVP", new char[] { ' ' }, new char[] { '%', '?', ' ' });
            if (!String.IsNullOrEmpty(tempdata))
            {
                PayloadTypeMetadata = Convert.ToInt32(tempdata);
                if (UseTrackNames)
                    Token = "track" + StringHelper.GetFieldValue(newans, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                // As with video and audio, a control value without rtsp leaves CustomHeader empty.
                CustomHeader = StringHelper.GetFieldValue(newans, "control", new char[] { ':' }, new char[] { '%' });
                CustomHeader = CustomHeader.Contains("rtsp") ? CustomHeader : "";
                Options.HasMetadata = true;
            }
            else
            {
                Options.HasMetadata = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }


        // VideoOnly forces both optional flags off, whatever state they held before.
        if (TransportType == NetworkStreamType.VideoOnly)
        {
            Options.HasAudio = false;
            Options.HasMetadata = false;
        }

        //определяем типы потоков, которые будут передаваться
        if (Options.HasVideo && Options.HasAudio && Options.HasMetadata)
        {
            FallbackTransportType = NetworkStreamType.VideoaAndAudioAndMetadata;
        }
        else if (Options.HasVideo && Options.HasAudio && !Options.HasMetadata)
        {
            FallbackTransportType = NetworkStreamType.VideoAndAudio;
        }
        else if (Options.HasVideo && !Options.HasAudio && Options.HasMetadata)
        {
            FallbackTransportType = NetworkStreamType.VideoAndMetadata;
        }
        else if (Options.HasVideo && !Options.HasAudio && !Options.HasMetadata)
        {
            FallbackTransportType = NetworkStreamType.VideoOnly;
        }
        else if (!Options.HasVideo && !Options.HasAudio && Options.HasMetadata)
        {
            FallbackTransportType = NetworkStreamType.MetadataOnly;
        }
        else if (!Options.HasVideo && Options.HasAudio && !Options.HasMetadata)
        {
            FallbackTransportType = NetworkStreamType.AudioOnly;
        }
        return true;
    }
    /// <summary>
    /// Returns false when the Session id or either half of the channel/port pair is missing; the
    /// later client_port and server_port numbers are optional and stay unchanged when absent.
    /// </summary>
    public override bool ProbeCapabilities(string replyStr, bool isJSON)
    {
        string tempstr; 
        //Сохраняем ID сессии. можно еще и timeout подсмотреть)
        tempstr = StringHelper.GetFieldValue(replyStr, "timeout", new char[] { '=' }, new char[] { });
        if (String.IsNullOrEmpty(tempstr))
        {
            // With no timeout parameter the delay falls back to 15; timeout=60 gives 60.
            ReconnectDelay = 15;
        }
        else
        {
            ReconnectDelay = Convert.ToInt32(tempstr);
        }

        // The session id ends at ; or a line break, so in Session: ABC;timeout=60 it stops before
        // the timeout part.
        ProfileName = StringHelper.GetFieldValue(replyStr, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(ProfileName)) return false;

        //На сколько я понимаю - тут мы задаём порты, через которые будем слать запросы на сервер:
        //В случае, если сервер странный - придется передавать правильные порты
        Hostname = StringHelper.GetFieldValue(replyStr, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (String.IsNullOrEmpty(Hostname))
        {
            Hostname = StringHelper.GetFieldValue(replyStr, "client_port", new char[] { '=' }, new char[] { '-' });
            if (String.IsNullOrEmpty(Hostname)) return false;
        }

        Username = StringHelper.GetFieldValue(replyStr, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(Username))
        {
            Username = StringHelper.GetFieldValue(replyStr, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(Username)) return false;
        }

        // These are read even when interleaved was present, so a reply carrying both fields sets
        // both groups of properties.
        string tstr = StringHelper.GetFieldValue(replyStr, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!String.IsNullOrEmpty(tstr))
            ClientPortBegin = Convert.ToInt32(tstr);

        tstr = StringHelper.GetFieldValue(replyStr, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(tstr))
            VideoHeight = Convert.ToInt32(tstr);

        // server_port=6970-6971 gives FrameRate 6970 and BitRate 6971.
        tstr = StringHelper.GetFieldValue(replyStr, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!String.IsNullOrEmpty(tstr))
            FrameRate = Convert.ToInt32(tstr);

        tstr = StringHelper.GetFieldValue(replyStr, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(tstr))
            BitRate = Convert.ToInt32(tstr);
        return true;
    }
    /// <summary>
    /// Follows the same interleaved-then-client_port pattern as ProbeCapabilities, storing into
    /// SessionKey and Password and the optional ports into GopLength, Quality, ChannelIndex and
    /// MaxRetries; it needs no Session header.
    /// </summary>
    public override bool OpenControlChannel(string answer, bool isJSON)
    {
        SessionKey = StringHelper.GetFieldValue(answer, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (String.IsNullOrEmpty(SessionKey))
        {
            SessionKey = StringHelper.GetFieldValue(answer, "client_port", new char[] { '=' }, new char[] { '-' });
            if (String.IsNullOrEmpty(SessionKey)) return false;
        }

        Password = StringHelper.GetFieldValue(answer, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(Password))
        {
            Password = StringHelper.GetFieldValue(answer, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(Password)) return false;
        }

        string tstr = StringHelper.GetFieldValue(answer, "client_port", new char[] { '=' }, new char[] { '-' });
        if (!String.IsNullOrEmpty(tstr))
            GopLength = Convert.ToInt32(tstr);

        tstr = StringHelper.GetFieldValue(answer, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(tstr))
            Quality = Convert.ToInt32(tstr);

        tstr = StringHelper.GetFieldValue(answer, "server_port", new char[] { '=' }, new char[] { '-' });
        if (!String.IsNullOrEmpty(tstr))
            ChannelIndex = Convert.ToInt32(tstr);

        tstr = StringHelper.GetFieldValue(answer, "server_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(tstr))
            MaxRetries = Convert.ToInt32(tstr);
        return true;
    }
    /// <summary>
    /// Stores only the two numbers of the interleaved channel pair, or of client_port when
    /// interleaved is absent, and returns false if either is missing.
    /// </summary>
    public override bool NegotiateTransport(string answer, bool isJSON)
    {
        DeviceModel = StringHelper.GetFieldValue(answer, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (String.IsNullOrEmpty(DeviceModel))
        {
            DeviceModel = StringHelper.GetFieldValue(answer, "client_port", new char[] { '=' }, new char[] { '-' });
            if (String.IsNullOrEmpty(DeviceModel)) return false;
        }

        DeviceSerial = StringHelper.GetFieldValue(answer, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(DeviceSerial))
        {
            DeviceSerial = StringHelper.GetFieldValue(answer, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(DeviceSerial)) return false;
        }
        return true;
    }
}
