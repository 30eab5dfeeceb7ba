/*
 * Builds an RTSP session whose response-parsing overrides first run the base class parse and then
 * pass the same response text to a method of the State object. An SDP parser reads payload types,
 * track paths, control URLs, decoder configuration bytes and an audio codec description from that
 * text. It records which of video, audio and metadata it found and rewrites SecondaryStreamType to
 * match. ReceiveMedia then reads SecondaryStreamType to choose which stream settings to build
 * before running an RTP receive loop over the TCP connection's stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using MideDor.DevCon.GallaDor.Basic.RTP.Core;
using Gardalor.Config;
using Basic.Deprecated;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

/// <summary>
/// Session that keeps all parsed SDP and stream data in State, which the constructor replaces with
/// a fresh RtspSessionParser4.
/// </summary>
public class RtspStreamSource2 : UdpRtspSession
{
    public RtspStreamSource2(string ip, string password, NetworkStreamType streamType, string serverIp,
        int serverPort,
        string login, bool archive, bool lowRes, bool doubleHiRes, bool lowResChroma, bool hiResChroma,
        bool metadata, bool audio)
        : base(ip, password, streamType, serverIp, serverPort, login, archive, lowRes, doubleHiRes, lowResChroma
            , hiResChroma, metadata, audio)
    {
        // State is replaced before any property is set, so values the base constructor may have
        // placed in State are not kept.
        State = new RtspSessionParser4();

        State.IsAuthenticated = false;
        State.Manufacturer = ip;
        State.FirmwareVersion = password;
        State.UseRtcp = lowRes;
        State.UseUdp = lowResChroma;
        State.UseSecureChannel = metadata;
        State.PrimaryStreamType = streamType;
        State.IsRealTimeMode = doubleHiRes;
        // Context starts at its default value; the SDP parse later sets its video, audio and
        // metadata flags.
        State.Context = default(ProcessingState);
        // UURID, taken from hiResChroma, later decides whether track paths are read from the SDP.
        State.UURID = hiResChroma;
        State.ServerVersion = string.Format("rtsp://{0}:{1}{2}", serverIp, serverPort, StreamPath);
    }

    /// <summary>
    /// Both branches return the base result, so this override adds no check of its own.
    /// </summary>
    protected override bool ParseOptionsResponse(string response)
    {
        if (!base.ParseOptionsResponse(response))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Succeeds only when the base parse and State.CheckCredentials both succeed; the false
    /// argument selects the RTP/AVP payload lookup in the SDP parser.
    /// </summary>
    protected override bool ParseDescribeResponse(string response)
    {
        if (!base.ParseDescribeResponse(response))
        {
            return false;
        }
        // Runs only after the base parse succeeds, because the && short-circuits.
        return State.CheckCredentials(response, false);
    }

    protected override bool ParseSetupVideoResponse(string response)
    {
        if (!base.ParseSetupVideoResponse(response))
        {
            return false;
        }

        // As in the other setup overrides, the State call is skipped when the base parse fails.
        return State.SendRequest(response, false);
    }

    protected override bool ParseSetupAudioResponse(string response)
    {
        if (!base.ParseSetupAudioResponse(response))
        {
            return false;
        }
        return State.ReadResponse(response, false);
    }

    protected override bool ParseSetupMetadataResponse(string response)
    {
        if (!base.ParseSetupMetadataResponse(response))
        {
            return false;
        }
        return State.Reconnect(response, false);
    }

    /// <summary>
    /// Builds one StreamSettings per kind of media allowed by SecondaryStreamType, so a DESCRIBE
    /// parse that rewrote SecondaryStreamType must come first.
    /// </summary>
    public override void ReceiveMedia(Action<byte[], bool> onVideoReceived, Action<byte[], bool> onAudioReceived, Action<byte[], bool> onMetadataReceived,
        Action<byte[]> onRawDataReceived, CancellationToken cancelationToken)
    {
        var sources = new List<StreamSettings>();

        //Настраиваем источник видео на прием
        if (State.SecondaryStreamType == NetworkStreamType.VideoAndAudio
            || State.SecondaryStreamType == NetworkStreamType.VideoOnly
            || State.SecondaryStreamType == NetworkStreamType.VideoaAndAudioAndMetadata
            || State.SecondaryStreamType == NetworkStreamType.VideoAndMetadata)
        {
            // Convert.ToByte throws when a value is not a number from 0 to 255, so channel values
            // such as "300" stop the receive set-up with an exception.
            var videoStreamSettings = new StreamSettings(Convert.ToByte(State.Host),
                Convert.ToByte(State.UserName),
                State.VideoPayloadType, null, false, onVideoReceived, onRawDataReceived);
            sources.Add(videoStreamSettings);
        }
        //Настраиваем источник аудио на прием
        if (State.SecondaryStreamType == NetworkStreamType.VideoAndAudio || State.SecondaryStreamType == NetworkStreamType.AudioOnly
            || State.SecondaryStreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
        {
            // Audio settings use Cookie and Nonce as their two byte values and the audio payload
            // type found in the SDP.
            var audioStreamSettings = new StreamSettings(Convert.ToByte(State.Cookie),
                Convert.ToByte(State.Nonce),
                State.AudioPayloadType, null, false, onAudioReceived, onRawDataReceived);
            sources.Add(audioStreamSettings);
        }
        //Настраиваем источник метаданных на прием
        if (State.SecondaryStreamType == NetworkStreamType.VideoaAndAudioAndMetadata ||
            State.SecondaryStreamType == NetworkStreamType.VideoAndMetadata ||
            State.SecondaryStreamType == NetworkStreamType.MetadataOnly)
        {
            // Metadata settings use Realm and Vendor as their byte values; VideoAndAudio does not
            // include metadata.
            var metadataStreamSettings = new StreamSettings(Convert.ToByte(State.Realm),
                Convert.ToByte(State.Vendor),
                State.MetadataPayloadType, null, false, onMetadataReceived, onRawDataReceived);
            sources.Add(metadataStreamSettings);
        }
        // The list is empty when SecondaryStreamType matches none of the listed combinations, for
        // example when no SDP parse set it.
        if (sources.Count > 0)
        {
            // The same TCP stream is passed in both stream positions, so all tracks are read from
            // the RTSP connection.
            var rtspClient = new RtpReceiver(TcpConnection.GetStream(),
                TcpConnection.GetStream(), sources, State);
            rtspClient.ReceiveLoop();
        }
        else
        {
            // Raised instead of receiving when no track was configured.
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        }
    }
}

/// <summary>
/// Parses an SDP text into payload types, track paths and presence flags, then derives
/// SecondaryStreamType from what it found.
/// </summary>
public class SdpParser : RtspTrackParser2
{
    public override bool CheckCredentials(string sdp, bool useGCloud)
    {
        string sdp_temp = (string)sdp.Clone();
        // Line breaks become '%', so the whole SDP is one string and '%' (char 37) serves as the
        // end-of-line terminator in later lookups; "a=control:track1\r\n" becomes
        // "a=control:track1%%".
        sdp_temp = sdp_temp.Replace("\r", "%"); // Убираем маркер \r
        sdp_temp = sdp_temp.Replace("\n", "%"); // Убираем маркер \n
        #region Парсинг URL

        #region Парсинг Content-Base
        // The separators are ':' and ' ' (chars 58 and 32) and the terminator is '%'.
        string url = TextParser.GetFieldValue(sdp_temp, "Content-Base", new char[2] {(char) 58, (char) 32}, new char[1] {(char) 37})
            .Trim();
        // ServerVersion is overwritten only when the SDP carries a Content-Base value; otherwise
        // the constructor's URL stays.
        if (!string.IsNullOrEmpty(url))
        {
            ServerVersion = url;
        }
        #endregion
        #region Парсинг видеопотока
        Regex _regex = null;
        Match match = null;
        if (PrimaryStreamType == NetworkStreamType.VideoOnly || PrimaryStreamType == NetworkStreamType.VideoAndAudio || PrimaryStreamType == NetworkStreamType.VideoAndMetadata || PrimaryStreamType == NetworkStreamType.VideoaAndAudioAndMetadata) {
            // The pattern allows optional whitespace around '=' in the media line.
            _regex = new Regex(@"m\s?=\s?video");
            match = _regex.Match(sdp_temp);
            // sdp_temp is narrowed to the text after the video media line, so later lookups find
            // fields of the video section first.
            sdp_temp = TextParser.GetFieldValue(sdp_temp, match.Value, new char[1] {' '}, new char[0]);
            // This lookup uses the unmodified sdp, not the narrowed text.
            ServerName = TextParser.GetFieldValue(sdp , "0", new char[1] {' '}, new char[1] {' '});

            if (!useGCloud) {
                // The payload type follows "RTP/AVP" on the media line; "m=video 0 RTP/AVP 96"
                // yields "96".
                string payloaderType = TextParser.GetFieldValue(sdp_temp , "RTP/AVP", new char[1] {(char) 32}, new char[3] {(char) 37 , (char) 63 , (char) 32});
                if (!string.IsNullOrEmpty(payloaderType)) {
                    VideoPayloadType = int.Parse(payloaderType);
                } else {
                    // Returning here leaves the video fields and presence flags unset and makes
                    // the DESCRIBE parse fail.
                    return false;
                }
            } else {
                // int.Parse throws on an empty result; "a=rtpmap:96 H264/90000" gives "96", cut at
                // the space or 'H'.
                VideoPayloadType = int.Parse(TextParser.GetFieldValue(sdp_temp , "rtpmap" , new char[1] {(char) 58} , new char[2] {(char) 32 , 'H'}));
            }
            if (UURID)
            {

                // "trac" plus separator 'k' locates the track suffix, so "control:track1%" gives
                // "track" + "1" = "track1".
                StreamPath = "track" + TextParser.GetFieldValue(sdp_temp, "trac", new char[1] {'k'},
                    new char[2] {'%', '?'});
                // An empty suffix leaves exactly "track", so the videoID= form is tried instead.
                if (StreamPath == "track")
                    StreamPath = "videoID=" + TextParser.GetFieldValue(sdp_temp, "videoID", new char[1] {'='},
                        new char[2] {'%', '?'});
            }
            ApiVersion = TextParser.GetFieldValue(sdp_temp, "control", new char[1]{':' }, new char[1] {'%' });
            // Only a control value containing "rtsp" is kept; any other value becomes empty.
            ApiVersion = ApiVersion.Contains(@"rtsp") ? ApiVersion : "";
            #region Парсинг SPS и PPS пакетов

            string sps_pps = "";
            string sps = "";
            string pps = "";
            sps_pps = TextParser.GetFieldValue(sdp_temp, "sprop-parameter-sets", new char[1] {'='},
                new char[4] {'%', '?', ' ', ';'});
            // Without UseSecureChannel (set from the metadata flag), sps and pps stay empty.
            if (UseSecureChannel)
            {
                string[] SPS_PPS_array = sps_pps.Split(new char[1] { ',' });
                // A single entry fills only sps, and pps stays empty.
                if (SPS_PPS_array.Length < 2)
                {
                    sps = SPS_PPS_array[0];
                }
                else
                {
                    sps = SPS_PPS_array[0];
                    pps = SPS_PPS_array[1];
                }
            }
            byte[] lastFoundFrameType = FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.FrameOnly);
            // VideoConfigBytes is the start bytes followed by the decoded first parameter set;
            // AudioConfigBytes below gets the same prefix followed by the second set.
            VideoConfigBytes =
                ByteArrayJoiner.Concat2(lastFoundFrameType, Base64Helper.Decode(sps)).ToArray();

            AudioConfigBytes =
                ByteArrayJoiner.Concat2(lastFoundFrameType, Base64Helper.Decode(pps)).ToArray();
            #endregion
            #region Установка признака что видеопоток найден
            // Context is reset only in the video branch, so audio-only and metadata-only parses
            // keep earlier flag values.
            Context.Reset();
            Context.IsVideoPresent = true;
            #endregion
        }
        #endregion

        #region Парсинг аудиопотока
        if (PrimaryStreamType == NetworkStreamType.AudioOnly || PrimaryStreamType == NetworkStreamType.VideoAndAudio
                                                   || PrimaryStreamType == NetworkStreamType.VideoaAndAudioAndMetadata) {
            // The full text is reloaded because sdp_temp was narrowed to the video section above.
            sdp_temp = (string)sdp.Clone();
            sdp_temp = sdp_temp.Replace("\r" , "%"); // Убираем маркер \r
            sdp_temp = sdp_temp.Replace("\n" , "%"); // Убираем маркер \n
            _regex = new Regex(@"m\s?=\s?audio");
            match = _regex.Match(sdp_temp);
            // An empty match means no audio media line, which marks audio as absent.
            if (!string.IsNullOrEmpty(match.Value)) {
                sdp_temp = TextParser.GetFieldValue(sdp_temp , match.Value , new char[1]{' '}, new char[0]);
                string payloaderType = TextParser.GetFieldValue(sdp_temp, "RTP/AVP" , new char[1] {(char) 32} , new char[3] {(char) 37 , (char) 63 , (char) 32});
                if (!string.IsNullOrEmpty(payloaderType)) {
                    AudioPayloadType = int.Parse(payloaderType);
                    if(UURID)
                    {
                        StreamUrl = "track" + TextParser.GetFieldValue(sdp_temp, "trac", new char[1] { 'k' },
                            new char[2] { '%', '?' });

                        if (StreamUrl == "track")
                            StreamUrl = "audioID=" + TextParser.GetFieldValue(sdp_temp, "audioID", new char[1] { '=' },
                                new char[2] { '%', '?' });
                    }

                    ProxyAddress = TextParser.GetFieldValue(sdp_temp, "control",new char[1]{ ':'}, new char[1] {'%' });
                    ProxyAddress = ProxyAddress.Contains(@"rtsp") ? ProxyAddress : "";
                    // Lowercasing lets the codec checks below use lowercase names.
                    string sdp_temp2 = sdp_temp.ToLower();
                    // The codec name lies between the space and '/' of the rtpmap line;
                    // "a=rtpmap:97 MPEG4-GENERIC/16000" becomes "mpeg4-generic".
                    string mpeg4MusicType = TextParser.GetFieldValue(sdp_temp2 , "rtpmap" , new char[1] {' '} , new char[1] {'/'});
                    // RawPayload layout: a 4-byte little-endian int with the name length, the
                    // UTF-8 name, then for some codecs an extra parameter string with no length;
                    // "aac" gives 03 00 00 00, then "aac", then the mode text.
                    MemoryStream audioBytes = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(audioBytes);
                    string type = string.Empty;
                    if (mpeg4MusicType.Contains("mpeg")) {
                        type = EncodingFormats.aac.ToString();
                        string mode = TextParser.GetFieldValue(sdp_temp2 , "mode" , new char[1] {';'} , new char[1] {'%'});
                        writer.Write(type.Length);
                        writer.Write(Encoding.UTF8.GetBytes(type));
                        writer.Write(Encoding.UTF8.GetBytes(mode));
                    } else if (mpeg4MusicType.Contains(@"726")) {
                        type = EncodingFormats.g726.ToString();
                        // The text between '-' and '/' is kept, so "g726-32/8000" gives "32".
                        string mpeg1q1 = TextParser.GetFieldValue(sdp_temp2 , "726" , new char[1] { '-'}, new char[1] {'/'});
                        writer.Write(type.Length);
                        writer.Write(Encoding.UTF8.GetBytes(type));
                        writer.Write(Encoding.UTF8.GetBytes(mpeg1q1));
                    } else if (mpeg4MusicType.Contains(@"amr")) {
                        type = EncodingFormats.arm.ToString();
                        writer.Write(type.Length);
                        writer.Write(Encoding.UTF8.GetBytes(type));
                    } else if (mpeg4MusicType.Contains(@"pcma")) {
                        type = EncodingFormats.g7231.ToString();
                        writer.Write(type.Length);
                        writer.Write(Encoding.UTF8.GetBytes(type));
                    } else if (mpeg4MusicType.Contains(@"pcmu")) {
                        type = EncodingFormats.g711.ToString();
                        writer.Write(type.Length);
                        writer.Write(Encoding.UTF8.GetBytes(type));
                    } else {
                        Logger.Log("Macroscop не поддерживает тип кодека " + mpeg4MusicType);
                        type = EncodingFormats.Unknown.ToString();
                        writer.Write(type.Length);
                        writer.Write(Encoding.UTF8.GetBytes(type));
                    }
                    // The buffer is copied from the start of the stream before the writer and
                    // stream are closed.
                    RawPayload = new byte[(int)audioBytes.Length];
                    audioBytes.Seek(0 , SeekOrigin.Begin);
                    audioBytes.Read(RawPayload , 0 , (int)audioBytes.Length);
                    writer.Close();
                    audioBytes.Close();
                    Context.IsAudioPresent = true;
                } else {
                    Context.IsAudioPresent = false;
                    Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            } else {
                Context.IsAudioPresent = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        #endregion
        #region Парсинг метаданных
        if (PrimaryStreamType == NetworkStreamType.MetadataOnly
            || PrimaryStreamType == NetworkStreamType.VideoAndMetadata
            || PrimaryStreamType == NetworkStreamType.VideoaAndAudioAndMetadata) {
            // The audio media line is searched in the current sdp_temp, then the next "m=" after
            // it, so metadata is read from the media section that follows audio.
            _regex = new Regex(@"m\s?=\s?audio");
            match = _regex.Match(sdp_temp);
            sdp_temp = TextParser.GetFieldValue(sdp_temp, match.Value, new char[1] { ' '}, new char[0]);
            sdp_temp = TextParser.GetFieldValue(sdp_temp, "m=", new char[1] { ' '}, new char[0]);
            string payloaderType = TextParser.GetFieldValue(sdp_temp, "RTP/AVP", new char[1] { ' '}, new char[3] { '%', '?', ' '});
            if (!string.IsNullOrEmpty(payloaderType)) {
                MetadataPayloadType = int.Parse(payloaderType);
                if (UURID)
                {
                    // Unlike video and audio, there is no fallback when no "trac" suffix is found.
                    SessionToken = "track" + TextParser.GetFieldValue(sdp_temp, "trac", new char[1] {'k'},
                        new char[2] {'%', '?'});
                }
                ProxyUser = TextParser.GetFieldValue(sdp_temp, "control", new char[1] { ':'}, new char[1] { '%'});
                ProxyUser = ProxyUser.Contains(@"rtsp") ? ProxyUser : "";
                // IsStopped marks metadata as present; the rewrite below reads it that way.
                Context.IsStopped = true;
            } else {
                Context.IsStopped = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }
        }
        #endregion
        // A VideoOnly request clears audio and metadata flags that an earlier parse may have left
        // set.
        if (PrimaryStreamType == NetworkStreamType.VideoOnly) {
            Context.IsAudioPresent = false;
            Context.IsStopped = false;
        }

        #endregion
        #region Перезапись StreamType в соответствии с доступностью аудио метаданных
        // The flags choose the type; for example video and metadata found without audio gives
        // VideoAndMetadata. Audio with metadata but no video, or nothing found, matches no branch
        // and keeps the previous value.
        if (Context.IsVideoPresent && Context.IsAudioPresent && Context.IsStopped) {
            SecondaryStreamType = NetworkStreamType.VideoaAndAudioAndMetadata;
        } else if (Context.IsVideoPresent && Context.IsAudioPresent && !Context.IsStopped) {
            SecondaryStreamType = NetworkStreamType.VideoAndAudio;
        } else if (Context.IsVideoPresent && !Context.IsAudioPresent && Context.IsStopped) {
            SecondaryStreamType = NetworkStreamType.VideoAndMetadata;
        } else if (Context.IsVideoPresent && !Context.IsAudioPresent && !Context.IsStopped) {
            SecondaryStreamType = NetworkStreamType.VideoOnly;
        } else if (!Context.IsVideoPresent && !Context.IsAudioPresent && Context.IsStopped) {
            SecondaryStreamType = NetworkStreamType.MetadataOnly;
        } else if (!Context.IsVideoPresent && Context.IsAudioPresent && !Context.IsStopped) {
            SecondaryStreamType = NetworkStreamType.AudioOnly;
        }
        #endregion
        // Missing audio or metadata only logs an error; false is returned only when the video
        // payload type is missing.
        return true;
    }
}
