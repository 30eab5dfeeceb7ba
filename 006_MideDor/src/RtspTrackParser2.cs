/*
 * Parses RTSP server responses into the stream settings held by the RTSPSourceBase members.
 * CheckCredentials takes SDP text from a DESCRIBE response and flattens its line breaks. It then
 * cuts the text step by step down to the video, audio and metadata media sections that
 * PrimaryStreamType selects. From these it fills payload types, control paths, parameter-set
 * bytes, an audio codec descriptor and the Context flags, and derives SecondaryStreamType from
 * those flags. SendRequest, ReadResponse and Reconnect each read a Transport channel pair from
 * interleaved or, failing that, client_port, and SendRequest also reads timeout and Session; all
 * lookups go through StringParser.GetFieldValue.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Linq;
using System.Net.Sockets;
using Basic.Utils;
using Basic.Deprecated;
using System.Text.RegularExpressions;
using Gardalor.Config;
using MideDor.DevCon.GallaDor.Basic.RTP.Core;

/// <summary>
/// RTSP интерфейс. 
/// </summary>
public class RtspTrackParser2:RTSPSourceBase
{    
    #region Properties
    /// <summary>
    /// Стартовый код и SPS видеопотока
    /// </summary>
    public byte[] VideoConfigBytes;
    /// <summary>
    /// Стартовый код и PPS видеопотока
    /// </summary>
    public byte[] AudioConfigBytes;
    #endregion

    #region ClassMethods
    /// <summary>
    /// Захватывает параметры RTSP видеопотока.
    /// </summary>
    /// <param name="strResponse">Ответ сервера на команду DESCRIBE</param>
    /// <param name="isUseH264">Флаг использования компрессии h264/h265</param>
    public override bool CheckCredentials(string strResponse,bool isUseH264) 
    {
        // The working copy is what gets narrowed section by section below; strResponse itself
        // stays whole and is still read for ServerName.
        string curResponse=(string)strResponse.Clone();

        // Both CR and LF become '%', so a CRLF line ending becomes "%%" and '%' can act as the
        // single line-end stop character in the lookups below.
        curResponse=curResponse.Replace("\r", "%");
	    curResponse=curResponse.Replace("\n", "%");

        string payloadStr, audioPayloadStr, payloadStrTemp;

        #region Get the content base
        // The Content-Base value runs to the next '%', that is, to the end of its header line;
        // ServerVersion is assigned only when it is non-empty, so a response without this header
        // keeps the earlier value.
        string strTemp0 = StringParser.GetFieldValue(curResponse, "Content-Base", new char[] {':', ' '}, new char[] {'%' }).Trim();
        if (!string.IsNullOrEmpty(strTemp0))
        {
            ServerVersion = strTemp0;
        }
        #endregion
            
        Regex reg = null;
        Match mat = null;
        #region Format media information for m = video
        if ((PrimaryStreamType == NetworkStreamType.VideoOnly) || (PrimaryStreamType == NetworkStreamType.VideoAndAudio)
            || (PrimaryStreamType == NetworkStreamType.VideoAndMetadata) || (PrimaryStreamType == NetworkStreamType.VideoaAndAudioAndMetadata))
        {
            // The pattern allows an optional space on each side of '=', so both "m=video" and "m =
            // video" match.
            reg = new Regex(@"m\s?=\s?video");

            mat = reg.Match(curResponse);

            // curResponse is cut to the text that follows the matched media line, so later lookups
            // for RTP/AVP, rtpmap, control and sprop-parameter-sets find the video section's
            // values first; the audio search below only looks past this point.
            curResponse = StringParser.GetFieldValue(curResponse, mat.Value, new char[] {' '}, new char[0]);

            ServerName = StringParser.GetFieldValue(strResponse, "0", new char[]{' '}, new char[]{' '});

            // With isUseH264 set, the payload type comes from rtpmap, read from ':' up to a space
            // or 'H', so "a=rtpmap:96 H264/90000" gives 96; int.Parse throws FormatException if
            // that yields no number.
            if (isUseH264 == false)
            {
                // Without H264 the payload type is the number after "RTP/AVP", so "m=video 0
                // RTP/AVP 96%%" gives 96. An empty result makes the method return false before any
                // Context flag is touched.
                payloadStrTemp = StringParser.GetFieldValue(curResponse, "RTP/AVP", new char[]{' '}, new char[]{'%', '?', ' '});
                if(!string.IsNullOrEmpty(payloadStrTemp))
                {
                    VideoPayloadType = int.Parse(payloadStrTemp);
                }
                else
                {
                    return false;
                }
            }
            else
                VideoPayloadType = int.Parse(StringParser.GetFieldValue(curResponse, "rtpmap", new char[] {':'}, new char[] {' ', 'H'}));

            if (_IsUseDoubleSensor)
            {
                // The text after "trac", from the 'k' up to '%' or '?', is appended to "track", so
                // "a=control:track1%" gives "track1". When nothing is found, the result is a bare
                // "track", and the videoID= form is used instead.
                StreamPath = "track" + StringParser.GetFieldValue( curResponse, "trac", new char[] {'k'}, new char[] {'%', '?'});
                if (StreamPath == "track")
                {
                    StreamPath = "videoID=" + StringParser.GetFieldValue(curResponse, "videoID", new char[] { '=' }, new char[] { '%', '?' });
                }
            }
                
            // The control value is kept only if it contains "rtsp", meaning an absolute URL; a
            // relative value such as "track1" leaves ApiVersion empty.
            ApiVersion = StringParser.GetFieldValue(curResponse, "control", new char[] { ':' }, new char[] { '%' });
            ApiVersion = ApiVersion.Contains("rtsp") ? ApiVersion : "";
            string strSpropParameterSet="";
            string pps = "";
            string sps = "";


            // The value ends at '%', '?', a space or ';', so the next fmtp parameter is not
            // included.
            strSpropParameterSet = StringParser.GetFieldValue(curResponse, "sprop-parameter-sets", new char[] {'='}, new char[] {'%', '?', ' ', ';'});
                
            if (UseSecureChannel)
            {
                // The sets are comma-separated: the first is taken as SPS and the second, when
                // present, as PPS, so a single set leaves pps empty. Outside UseSecureChannel both
                // strings stay empty.
                string[] parameterSets = strSpropParameterSet.Split(new char[] { ',' });
                if (parameterSets.Length < 2)
                    sps = parameterSets[0];
                else
                {
                    sps = parameterSets[0];
                    pps = parameterSets[1];
                }
            }
                
            // Each config array holds the start-code bytes first and the decoded parameter set
            // after them.
            byte[] syncBytes = FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H265);
            VideoConfigBytes = ByteArrayJoiner.Concat2(syncBytes, Base64Converter.FromBase64StringRfc822(sps)).ToArray();
            AudioConfigBytes = ByteArrayJoiner.Concat2(syncBytes, Base64Converter.FromBase64StringRfc822(pps)).ToArray();

            // Context is reset only on this video path, before isVideoStream is set; the audio and
            // metadata flags are written afterwards by their own sections.
            Context.Reset();
            Context.isVideoStream = true;
        }
        #endregion

        #region Формирование и проверка параметров аудиопотока
        if ((PrimaryStreamType == NetworkStreamType.AudioOnly) || (PrimaryStreamType == NetworkStreamType.VideoAndAudio) || (PrimaryStreamType == NetworkStreamType.VideoaAndAudioAndMetadata))
        {
            reg = new Regex(@"m\s?=\s?audio");

            // The search runs in the already narrowed text. If there is no match, isAudioStream is
            // cleared and an error is logged, but the method still succeeds.
            mat = reg.Match(curResponse);
            if (!string.IsNullOrEmpty(mat.Value))
            {
                // As with video, the text is cut to what follows the audio media line.
                curResponse = StringParser.GetFieldValue(curResponse, mat.Value, new char[] {' '}, new char[] {});
                audioPayloadStr = StringParser.GetFieldValue(curResponse, "RTP/AVP", new char[]{' '}, new char[]{'%', '?', ' '});
                if (!string.IsNullOrEmpty(audioPayloadStr))
                {
                    AudioPayloadType = int.Parse(audioPayloadStr);
                    if (_IsUseDoubleSensor)
                    {
                        StreamUrl = "track" + StringParser.GetFieldValue(curResponse, "trac", new char[] {'k'}, new char[] {'%', '?'});
                        if (StreamUrl == "track")
                        {
                            StreamUrl = "audioID=" + StringParser.GetFieldValue( curResponse, "audioID", new char[] {'='}, new char[] {'%', '?'});
                        }
                    }
                        
                    ProxyAddress = StringParser.GetFieldValue(curResponse, "control", new char[] { ':' }, new char[] { '%' });
                    ProxyAddress = ProxyAddress.Contains("rtsp") ? ProxyAddress : "";
                    // Codec detection ignores case: the lowercased rtpmap value between the space
                    // and '/' is tested, so "a=rtpmap:0 PCMU/8000" gives "pcmu". The tests run in
                    // the order mpeg, 726, amr, pcma, pcmu, and the first substring hit wins.
                    string tempCurResponse = curResponse.ToLower();
                    string tempStrRtpMapInfo = StringParser.GetFieldValue(tempCurResponse, "rtpmap", new char[] { ' ' }, new char[] { '/' });
                    // RawPayload layout: a 4-byte little-endian int holding the codec name's
                    // length in chars, then the UTF-8 name. For MPA and G726 an unprefixed suffix
                    // follows, which a reader must take as the rest of the array.
                    MemoryStream ms = new MemoryStream();
                    BinaryWriter bw = new BinaryWriter(ms);
                    string tempStr = string.Empty;
                    if (tempStrRtpMapInfo.Contains("mpeg"))
                    {
                        tempStr = EncodingFormats.MPA.ToString();
                        // For MPEG audio the suffix is the mode text, read from after ';' up to
                        // the line end.
                        string modeStr = StringParser.GetFieldValue(tempCurResponse, "mode", new char[]{';'}, new char[]{'%'});
                        bw.Write((int)tempStr.Length);
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(tempStr));
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(modeStr));
                    }
                    else if (tempStrRtpMapInfo.Contains("726"))
                    {
                        tempStr = EncodingFormats.G726.ToString();
                        // For G726 the suffix is the bit rate between '-' and '/', so
                        // "g726-32/8000" gives "32".
                        string stringTemp = StringParser.GetFieldValue(tempCurResponse, "726", new char[] { '-' }, new char[] { '/' });
                        bw.Write((int)tempStr.Length);
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(tempStr));
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(stringTemp));

                    }
                    else if (tempStrRtpMapInfo.Contains("amr"))
                    {
                        tempStr = EncodingFormats.AMR.ToString();
                        bw.Write((int)tempStr.Length);
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(tempStr));
                    }
                    else if (tempStrRtpMapInfo.Contains("pcma"))
                    {
                        tempStr = EncodingFormats.PCM_ALAW.ToString();
                        bw.Write((int)tempStr.Length);
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(tempStr));
                    }
                    else if (tempStrRtpMapInfo.Contains("pcmu"))
                    {
                        tempStr = EncodingFormats.PCM_ULAW.ToString();
                        bw.Write((int)tempStr.Length);
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(tempStr));
                    }
                    else
                    {
                        // An unrecognised codec is still recorded, as EncodingFormats.Unknown, and
                        // isAudioStream is still set to true.
                        Logger.Log("Macroscop не поддерживает тип кодека " + tempStrRtpMapInfo);
                        tempStr = EncodingFormats.Unknown.ToString();
                        bw.Write((int)tempStr.Length);
                        bw.Write(System.Text.Encoding.UTF8.GetBytes(tempStr));
                    }
                    // The stream is rewound and copied whole into RawPayload before the writer and
                    // stream are closed.
                    RawPayload = new byte[ms.Length];
                    ms.Seek(0, SeekOrigin.Begin);
                    ms.Read(RawPayload, 0, (int)ms.Length);
                    bw.Close();
                    ms.Close();
                    Context.isAudioStream = true;
                }
                else
                {
                    Context.isAudioStream = false;
                    Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.") ;
                }
            }
            else
            {
                Context.isAudioStream = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        #endregion
            
        #region Формирование и проверка параметров метаданных
        if ((PrimaryStreamType == NetworkStreamType.MetadataOnly) || (PrimaryStreamType == NetworkStreamType.VideoAndMetadata) || (PrimaryStreamType == NetworkStreamType.VideoaAndAudioAndMetadata))
        {
            reg = new Regex(@"m\s?=\s?audio");

            mat = reg.Match(curResponse);

            // The metadata section is found by skipping past the audio media line and then moving
            // to the next "m=" line, so lookups below see the section that follows the audio one.
            curResponse = StringParser.GetFieldValue(curResponse, mat.Value, new char[] {' '}, new char[] {});
            curResponse = StringParser.GetFieldValue(curResponse, "m=", new char[] {' '}, new char[] {});
            payloadStr = StringParser.GetFieldValue(curResponse, "RTP/AVP", new char[]{' '}, new char[]{'%', '?', ' '});
            if (!string.IsNullOrEmpty(payloadStr))
            {
                metadataPayloadValue = int.Parse(payloadStr);
                if (_IsUseDoubleSensor)
                {
                    // Unlike video and audio, there is no ID= fallback, so a missing track token
                    // leaves SessionToken as "track".
                    SessionToken = "track" + StringParser.GetFieldValue(curResponse, "trac", new char[] { 'k' }, new char[] { '%', '?' });
                }
                    
                // As for video, this is an absolute control URL or an empty string.
                ProxyUser = StringParser.GetFieldValue(curResponse, "control", new char[] { ':' }, new char[] { '%' });
                ProxyUser = ProxyUser.Contains("rtsp") ? ProxyUser : "";
                Context.isMetadataStream = true;
            }
            else
            {
                Context.isMetadataStream = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }
        #endregion

        #region Определение флагов потоков.
        // For VideoOnly the audio and metadata flags are forced off, whatever state Context held
        // before.
        if (PrimaryStreamType == NetworkStreamType.VideoOnly)
        {
            Context.isAudioStream = false;
            Context.isMetadataStream = false;
        }
        #endregion

        #region Определение SecondaryStreamType
        // SecondaryStreamType reflects the sections actually found, not the ones requested. Audio
        // plus metadata without video, or no stream at all, matches no branch and leaves
        // SecondaryStreamType unchanged.
        if (Context.isVideoStream && Context.isAudioStream && Context.isMetadataStream)
        {
            SecondaryStreamType = NetworkStreamType.VideoaAndAudioAndMetadata;
        }
        else if (Context.isVideoStream && Context.isAudioStream && !Context.isMetadataStream)
        {
            SecondaryStreamType = NetworkStreamType.VideoAndAudio;
        }
        else if (Context.isVideoStream && !Context.isAudioStream && Context.isMetadataStream)
        {
            SecondaryStreamType = NetworkStreamType.VideoAndMetadata;
        }
        else if (Context.isVideoStream && !Context.isAudioStream && !Context.isMetadataStream)
        {
            SecondaryStreamType = NetworkStreamType.VideoOnly;
        }
        else if (!Context.isVideoStream && !Context.isAudioStream && Context.isMetadataStream)
        {
            SecondaryStreamType = NetworkStreamType.MetadataOnly;
        }
        else if (!Context.isVideoStream && Context.isAudioStream && !Context.isMetadataStream)
        {
            SecondaryStreamType = NetworkStreamType.AudioOnly;
        }
        #endregion

        return true;
    }

    /// <summary>
    /// Захватывает параметры сессии RTSP.
    /// </summary>
    /// <param name="strResponse">Ответ сервера на команду SETUP</param>
    public override bool SendRequest(string strResponse, bool isUseH264)
    {
        //timeout section
        string sTimeOut = StringParser.GetFieldValue(strResponse, "timeout", new char[] { '=' }, new char[0]);

        // A missing timeout gives 15 in ChannelIndex; a non-numeric value makes int.Parse throw.
        if(string.IsNullOrEmpty(sTimeOut))
            ChannelIndex = 15;
        else
            ChannelIndex = int.Parse(sTimeOut);
                
        //Session
        CameraModel = StringParser.GetFieldValue(strResponse, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        // The Session value is read from ':' up to ';' or a line break, so "Session:
        // 1234;timeout=60" drops the timeout part; no session means failure.
        if (string.IsNullOrEmpty(CameraModel))
        {
            return false;
        }

        // The channel pair is taken from interleaved first and from client_port second; in
        // "interleaved=0-1;" the first number, read between '=' and '-', goes to Host.
        Host = StringParser.GetFieldValue(strResponse, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (Host == string.Empty)
        {
            Host = StringParser.GetFieldValue(strResponse, "client_port", new char[] { '=' }, new char[] { '-' });
            if (Host == string.Empty)
                return false;
        }
        // The second number runs from '-' to ';' or a line break, so "interleaved=0-1;" gives
        // UserName "1". A missing half returns false, even when Host has already been assigned.
        UserName = StringParser.GetFieldValue(strResponse, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (UserName == string.Empty)
        {
                UserName = StringParser.GetFieldValue(strResponse, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (UserName == string.Empty)
                return false;
        }
            
        return true;
    }

    /// <summary>
    /// Извлекает каналы транспорта из ответа сервера
    /// </summary>
    /// <param name="strResponse">Ответ сервера</param>
    public override bool ReadResponse(string strResponse, bool isUseH264)
    {
        // This is the same interleaved-then-client_port extraction as in SendRequest, storing the
        // pair in Cookie and Nonce; a null result and an empty one both count as missing.
        Cookie = StringParser.GetFieldValue(strResponse, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(Cookie))
        {
            Cookie = StringParser.GetFieldValue(strResponse, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(Cookie))
                return false;
        }
        Nonce = StringParser.GetFieldValue(strResponse, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(Nonce))
        {
            Nonce = StringParser.GetFieldValue(strResponse, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(Nonce))
                return false;
        }
            
        return true;
    }        

    /// <summary>
    /// Извлекает каналы транспорта из ответа сервера
    /// </summary>
    /// <param name="strResponse">Ответ сервера</param>
    public override bool Reconnect(string strResponse, bool isUseH264)
    {
        // This is the same pair extraction again, storing the numbers in Realm and Vendor, with
        // the same failure rules.
        Realm = StringParser.GetFieldValue(strResponse, "interleaved", new char[] { '=' }, new char[] { '-' });
        if (string.IsNullOrEmpty(Realm))
        {
            Realm = StringParser.GetFieldValue(strResponse, "client_port", new char[] { '=' }, new char[] { '-' });
            if (string.IsNullOrEmpty(Realm))
                return false;
        }
        Vendor = StringParser.GetFieldValue(strResponse, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(Vendor))
        {
            Vendor = StringParser.GetFieldValue(strResponse, "client_port", new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(Vendor))
                return false;
        }
            
        return true;
    }
    #endregion
}
