/*
 * Opens an RTSP session whose server responses are parsed into an RtspResponseParser5, then
 * receives interleaved RTP for video, audio and metadata on the same TCP connection. Each Check*
 * override first applies the base check and then hands the response text to one SessionInfo
 * parser. The DESCRIBE parser fills payload types, control URLs, SPS/PPS bytes, a codec header and
 * ResultStreamType, and the three SETUP parsers fill one channel pair each. StartStreaming reads
 * all of that state, so every parse it depends on must have succeeded before it is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using MideDor.DevCon.IPc.Basic.RTP.Core;

/// <summary>
/// RTSP client that keeps the parsed session state in an RtspResponseParser5 and turns it into RTP
/// receivers once streaming starts.
/// </summary>
public class RtspStreamSource8: TcpRtspClient5
{
    /// <summary>
    /// Конструктор класса, выполняющего RTSP-коммуникации
    /// </summary>
    /// <param name="tcpProxyIPAddress">IP-адрес TCP-прокси-сервера</param>
    /// <param name="tcpProxyPort">Порт TCP-прокси-сервера</param>
    /// <param name="streamType">Тип передаваемых данных: видео+аудио, только видео, только аудио</param>
    /// <param name="rtspServerIPAddress">IP-адрес RTSP-сервера</param>
    /// <param name="rtspServerPort">Порт RTSP-сервера</param>
    /// <param name="rtspServerRelativePath">Относительный путь к RTSP-серверу</param>
    public RtspStreamSource8(
        string tcpProxyIPAddress,
        string tcpProxyPort,
        RtspStreamType streamType,
        string rtspServerIPAddress,
        int rtspServerPort,
        string rtspServerRelativePath,
        bool useTcpProxy, bool useUdpProxy, 
        bool doAuthetification, bool useSetupInBegin, bool sendHttpGetBeforeConnect, bool generateSdpAfterFristFrame, bool rtspSdpInFrags) :
        base(tcpProxyIPAddress, tcpProxyPort, streamType,
            rtspServerIPAddress, rtspServerPort, rtspServerRelativePath,
            useTcpProxy, rtspSdpInFrags)
    {
        // SessionInfo is created here as an RtspResponseParser5, which is what lets StartStreaming
        // cast it back to read the SPS and PPS bytes.
        SessionInfo = new RtspResponseParser5();
        SessionInfo.ReservedEnabledA = false;
        // The proxy address and port are stored as text in the scratch slots of the session
        // object, next to the option flags below.
        SessionInfo.ScratchValueTwo = tcpProxyIPAddress;
        SessionInfo.ScratchValueThree = tcpProxyPort;
        // Several constructor switches are stored under different names:
        // generateSdpAfterFristFrame enables splitting sprop-parameter-sets in ParseSdp, and
        // sendHttpGetBeforeConnect enables the trackId lookups.
        SessionInfo.ReservedFlag = useUdpProxy;
        SessionInfo.ConfigParsingEnabled = generateSdpAfterFristFrame;
        SessionInfo.KeepAliveEnabled = useSetupInBegin;
        SessionInfo.RequestedStreamType = streamType;
        SessionInfo.ReservedEnabledB = doAuthetification;
        // A fresh SessionFlags is required because ParseSdp calls StreamState.Reset and then sets
        // its audio and metadata flags.
        SessionInfo.StreamState = new SessionFlags();
        SessionInfo.TrackIdsEnabled = sendHttpGetBeforeConnect;
        // This is only the starting URL: ParseSdp replaces it when the DESCRIBE response carries a
        // non-empty Content-Base header.
        SessionInfo.ContentBase =
            string.Format("rtsp://{0}:{1}{2}", rtspServerIPAddress, rtspServerPort, Path);        
    }

    /// <summary>
    /// Adds nothing to the base check and returns its result unchanged.
    /// </summary>
    protected override bool CheckOptionsResponse(string message)
    {
        if (!base.CheckOptionsResponse(message))
            return false;

        return true;
    }

    /// <summary>
    /// The SDP is parsed only after the base check passes, so a rejected DESCRIBE response leaves
    /// the payload types and SPS/PPS bytes from any earlier parse in place.
    /// </summary>
    protected override bool CheckDescribeResponse(string message)
    {
        if (!base.CheckDescribeResponse(message))
            return false;

        return SessionInfo.ParseSdp(message, false);
    }

    /// <summary>
    /// The video SETUP response supplies the session id, the timeout and the first channel pair
    /// that StartStreaming uses for video.
    /// </summary>
    protected override bool CheckSetupVideoResponse(string message)
    {
        if (!base.CheckSetupVideoResponse(message))
            return false;

        return SessionInfo.ParseSetupResponse(message, false);
    }

    /// <summary>
    /// The audio SETUP response supplies the second channel pair, read through ParseTransportPorts.
    /// </summary>
    protected override bool CheckSetupAudioResponse(string message)
    {
        if (!base.CheckSetupAudioResponse(message))
            return false;
        return SessionInfo.ParseTransportPorts(message, false);
    }

    /// <summary>
    /// The metadata SETUP response supplies the third channel pair, read through ValidateTransport.
    /// </summary>
    protected override bool CheckSetupMetadataResponse(string message)
    {
        if (!base.CheckSetupMetadataResponse(message))
            return false;
        return SessionInfo.ValidateTransport(message, false);
    }

    /// <summary>
    /// Метод, запускающий прием данных по RTP и возвращающий ошибку в случае невыполнения команд из RTSP.
    /// </summary>
    /// <param name="onSetFrameVideoAction">Действие, выполняемое при приеме кадра</param>
    /// <param name="onErrorOccured">Действие, выполняемое при возникновении ошибки</param>
    public override void StartStreaming(
        Action<byte[], bool> onSetFrameVideoAction,
        Action<byte[], bool> onSetFrameAudioAction,
        Action<byte[], bool> onSetFrameMetadataAction,
        Action<byte[]> onErrorOccured,
        System.Threading.CancellationToken tCancel)
    {
        // One receiver is built per media kind present in ResultStreamType, each bound to its own
        // interleaved channel pair and frame callback.
        var rtpReceivers = new List<OutgoingPacket>();
        if ((SessionInfo.ResultStreamType == RtspStreamType.VideoAndAudio
             || SessionInfo.ResultStreamType == RtspStreamType.VideoOnly
             || SessionInfo.ResultStreamType == RtspStreamType.VideoaAndAudioAndMetadata
             || SessionInfo.ResultStreamType == RtspStreamType.VideoAndMetadata)) // Если требуется видео
        {
            // The channel strings must be decimal numbers from 0 to 255, since Convert.ToByte
            // throws on anything else; the video receiver also receives the frame start code bytes
            // that ParseSdp puts in front of SPS and PPS.
            OutgoingPacket rtpReceiver = new OutgoingPacket(Convert.ToByte(SessionInfo.InterleavedStartChannel),
                                     Convert.ToByte(SessionInfo.InterleavedEndChannel),
                                     SessionInfo.VideoPayloadType,
                                     FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.InternalResolution), false,
                                     onSetFrameVideoAction, onErrorOccured);
            rtpReceivers.Add(rtpReceiver);
            // SPS and then PPS are passed to the video callback with the flag set to true before
            // any RTP data is read, so the consumer has decoder configuration ahead of the first
            // frame.
            onSetFrameVideoAction((SessionInfo as RtspResponseParser5).VideoSpsBytes, true);
            onSetFrameVideoAction((SessionInfo as RtspResponseParser5).VideoPpsBytes, true);
        }

        // Audio is received for VideoAndAudio, AudioOnly and VideoaAndAudioAndMetadata.
        if (SessionInfo.ResultStreamType == RtspStreamType.VideoAndAudio
            || SessionInfo.ResultStreamType == RtspStreamType.VideoaAndAudioAndMetadata
            || SessionInfo.ResultStreamType == RtspStreamType.AudioOnly) // Если требуется аудио
        {
            // Audio gets no frame start bytes (null) and uses the channel pair parsed from the
            // audio SETUP response.
            OutgoingPacket rtpReceiver = new OutgoingPacket(Convert.ToByte(SessionInfo.SecondInterleavedStart),
                                     Convert.ToByte(SessionInfo.SecondInterleavedEnd),
                                     SessionInfo.AudioPayloadType,
                                     null, false,
                                     onSetFrameAudioAction, onErrorOccured);
            rtpReceivers.Add(rtpReceiver);
        }

        if (SessionInfo.ResultStreamType == RtspStreamType.VideoaAndAudioAndMetadata
            || SessionInfo.ResultStreamType == RtspStreamType.VideoAndMetadata) // Если требуется метадата
        {
            // Metadata uses the third channel pair and likewise gets no frame start bytes.
            OutgoingPacket rtpReceiver = new OutgoingPacket(Convert.ToByte(SessionInfo.ThirdInterleavedStart),
                                     Convert.ToByte(SessionInfo.ThirdInterleavedEnd),
                                     SessionInfo.MetadataPayloadType,
                                     null,
                                     false,
                                     onSetFrameMetadataAction, onErrorOccured);
            rtpReceivers.Add(rtpReceiver);
        }
        // With no receiver there is nothing to read, so the else branch throws instead of starting
        // the loop.
        if (rtpReceivers.Count > 0)
        {
            // The same connection stream is passed for both stream arguments, so RTP data and RTSP
            // traffic share one TCP socket; RunReceiveLoop runs on the calling thread until
            // tCancel stops it.
            RtspInterleavedReader rtpStreamer = new RtspInterleavedReader(Connection.GetStream(),
                Connection.GetStream(),
                rtpReceivers, SessionInfo);
            rtpStreamer.RunReceiveLoop(tCancel);
        }
        else
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
    }

}

/// <summary>
/// Класс данных для передачи в RTSP. Наследуется от контейнера с основной информацией.
/// </summary>
public class RtspResponseParser5: RtspParserBase4
{
    /// <summary>
    /// Битовое поле SPS NALU нижеследующих видеоданных
    /// </summary>
    public byte[] VideoSpsBytes;
    /// <summary>
    /// Битовое поле PPS NALU нижеследующих видеоданных
    /// </summary>
    public byte[] VideoPpsBytes;

    public RtspResponseParser5()
    {
    }
    /// <summary>
    /// Метод, выполняющий разбор результата DESCRIBE RTSP-запроса.
    /// </summary>
    /// <param name="message">Сообщение</param>
    /// <param name="isWebcam">Признак вебкамеры</param>
    public override bool ParseSdp(string message, bool isWebcam)
    {
        // Carriage returns and line feeds both become '%', so every SDP line end is a single
        // character the field lookups can stop at.
        string br = (string)message.Clone();
        br = br.Replace("\r", "%").Replace("\n", "%");
        // Строка Content-Base - есть результат обработки DESCRIBE, 
        // если она есть , корректируем путь к данным.
        string baseUrl = RtspTextParser.GetFieldValue(br, "Content-Base", new char[] { ':', ' ' }, new[] { '%' }).Trim();
        if (!string.IsNullOrEmpty(baseUrl))
            ContentBase = baseUrl;

        // Ищем описание видео
        var rVideo = new System.Text.RegularExpressions.Regex(@"m\s?=\s?video");
        // The pattern allows optional single spaces around '=', so both "m=video" and "m = video"
        // match.
        System.Text.RegularExpressions.Match mtcVideo = rVideo.Match(br);
        // br is replaced by the lookup result for the video media line, so every later search in
        // this method runs on that narrowed text and not on the whole SDP.
        br = RtspTextParser.GetFieldValue(br, mtcVideo.Value, new char[] { ' ' });
        // Unlike the surrounding lookups, this reads from the original message, not from the
        // narrowed br.
        StaticPayloadType = // Получаем номер видеотрека
            RtspTextParser.GetFieldValue(message, "0",
                                                           new char[] { ' ' }, new char[] { ' ' });
        // Callers here always pass false, so the RTP/AVP branch is the one taken, and a missing
        // payload number makes the whole DESCRIBE check fail.
        if (!isWebcam)
        {
            // Получаем без ошибок номер плейлоада
            string res = string.Empty;
            // The payload number is cut at '%', '?' or a space, so for "m=video 0 RTP/AVP 96%" the
            // lookup yields "96"; int.Parse throws if the text found is not numeric.
            res = RtspTextParser.GetFieldValue(br, "RTP/AVP", new char[] { ' ' }, new[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(res))
                VideoPayloadType = int.Parse(res);
            else
                return false;
        }
        else // Вебки постят другой вариант кодека
        {
            // Reads the number between ':' and a space or 'H' in the rtpmap attribute; no empty
            // check is made, so int.Parse throws when it is missing.
            VideoPayloadType =
                int.Parse(
                    RtspTextParser.GetFieldValue(br, "rtpmap", new[] { ':' }, new[] { ' ', 'H' }));
        }

        // "track" is put back in front of the text that follows "trac" and the 'k', so a value
        // like trackID=1 turns into "trackID=1".
        if (TrackIdsEnabled)
            VideoTrackUrl = "track" +
                                            RtspTextParser.GetFieldValue(br,
                                                                                              "trac", new[] { 'k' },
                                                                                              new[] { '%', '?' });//trackId получаем


        VideoControlUrl = RtspTextParser.GetFieldValue(br, "control", new[] { ':' }, new[] { '%' });
        // A control value is kept only if it contains "rtsp"; relative control values are dropped
        // and left empty.
        VideoControlUrl = VideoControlUrl.Contains("rtsp")
                                    ? VideoControlUrl : "";

        // Нужно для MP4 файла заголовка
        string vps = "";
        string spsString = "";
        string ppsString = "";
        // sprop-parameter-sets holds the SPS and PPS as comma-separated Base64, and the value ends
        // at line end, '?', a space or ';'.
        vps = RtspTextParser.GetFieldValue(br, "sprop-parameter-sets", new[] { '=' }, new[] { '%', '?', ' ', ';' });
        // The SPS and PPS strings are filled only when ConfigParsingEnabled is set, otherwise both
        // stay empty.
        if (ConfigParsingEnabled)
        {
            // With vps "AAAA,BBBB" the comma is at 4, so SPS is "AAAA" and PPS is Substring(5, 9 -
            // 4 - 1 = 4), "BBBB"; a value without a comma gives IndexOf -1 and Substring throws
            // ArgumentOutOfRangeException.
            spsString = vps.Substring(0, vps.IndexOf(","));
            ppsString = vps.Substring(vps.IndexOf(",") + 1, vps.Length - vps.IndexOf(",") - 1);
        }
        // The frame start bytes come from the configured internal resolution and are the same
        // bytes StartStreaming passes to the video receiver.
        byte[] frameStart = FrameStartCodes.GetFrameStartBytes(Gardalor.Config.VideoStreamFormats.InternalResolution);
        // Each parameter set is stored with the frame start bytes in front, ready to be passed
        // straight to the video callback; Convert.FromBase64String throws on text that is not
        // valid Base64.
        VideoSpsBytes = ByteArrayJoiner.Concat2(frameStart, Convert.FromBase64String(spsString)).ToArray();
        VideoPpsBytes = ByteArrayJoiner.Concat2(frameStart, Convert.FromBase64String(ppsString)).ToArray();

        // Устанавливаем флаги для команд
        StreamState.Reset();
        if (RequestedStreamType == RtspStreamType.AudioOnly
            || RequestedStreamType == RtspStreamType.VideoAndAudio
            || RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            // Ищем описание аудио
            rVideo = new System.Text.RegularExpressions.Regex(@"m\s?=\s?audio");
            // The audio search runs on br as narrowed to the video section, so the audio media
            // line must come after the video one.
            mtcVideo = rVideo.Match(br);
            if (!string.IsNullOrEmpty(mtcVideo.Value))
            {
                // br is narrowed again, now to the audio section, which the metadata step below
                // also starts from.
                br = RtspTextParser.GetFieldValue(br, mtcVideo.Value, new char[] { ' ' });
                string number = RtspTextParser.GetFieldValue(br, "RTP/AVP", new char[] { ' ' }, new[] { '%', '?', ' ' });
                if (!string.IsNullOrEmpty(number))
                {
                    AudioPayloadType = int.Parse(number); // Получаем плейлоад для аудио

                    if (TrackIdsEnabled)
                        AudioTrackUrl = "track" +
                                                       RtspTextParser.GetFieldValue(br,
                                                                                                         "trac",
                                                                                                         new[] { 'k' },
                                                                                                         new[] { '%', '?' });//trackId получаем
                    AudioControlUrl = RtspTextParser.GetFieldValue(br, "control", new[] { ':' }, new[] { '%' });
                    AudioControlUrl = AudioControlUrl.Contains("rtsp")
                                                ? AudioControlUrl : "";

                    // The SDP is lowered so codec names and the "mode" key match regardless of
                    // case.
                    string cString = br.ToLower();
                    // at is the rtpmap text from the first space up to '/', which is the encoding
                    // name, for example "mpeg4-generic" or "amr".
                    string at = RtspTextParser.GetFieldValue(cString, "rtpmap", new[] { ' ' }, new[] { '/' });
                    // CodecHeader is built as a 4-byte little-endian length from
                    // BinaryWriter.Write(int), then the UTF-8 format name, then for some codecs a
                    // mode string with no length prefix.
                    MemoryStream mstrm = new MemoryStream();
                    BinaryWriter bwrt = new BinaryWriter(mstrm);
                    string format = string.Empty;
                    // The checks run in order "mpeg", "726", "amr", and any other encoding falls
                    // through to the G711_A name.
                    if (at.Contains("mpeg"))
                    {
                        format = Basic.Deprecated.EncodingFormats.MPEG4_GENERIC.ToString();
                        string mode = RtspTextParser.GetFieldValue(cString, "mode", new[] { ';' }, new[] { '%' });
                        // format.Length counts characters, which equals the UTF-8 byte count here
                        // because the enum names are ASCII; for AMR the header is 03 00 00 00 'A'
                        // 'M' 'R', 7 bytes in all.
                        bwrt.Write(format.Length);
                        bwrt.Write(System.Text.Encoding.UTF8.GetBytes(format));
                        bwrt.Write(System.Text.Encoding.UTF8.GetBytes(mode));
                    }
                    else if (at.Contains("726"))
                    {
                        // The mode appended here is the text after "726-" up to the next '/'.
                        format = Basic.Deprecated.EncodingFormats.G722_1 .ToString();
                        string mode = RtspTextParser.GetFieldValue(cString, "726", new[] { '-' }, new[] { '/' });
                        bwrt.Write(format.Length);
                        bwrt.Write(System.Text.Encoding.UTF8.GetBytes(format));
                        bwrt.Write(System.Text.Encoding.UTF8.GetBytes(mode));
                    }
                    else if (at.Contains("amr"))
                    {
                        format = Basic.Deprecated.EncodingFormats.AMR.ToString();
                        bwrt.Write(format.Length);
                        bwrt.Write(System.Text.Encoding.UTF8.GetBytes(format));
                    }
                    else
                    {
                        // For the fallback only the length and the name are written, so a G711_A
                        // header is 4 + 6 = 10 bytes.
                        format = Basic.Deprecated.EncodingFormats.G711_A.ToString();
                        bwrt.Write(format.Length);
                        bwrt.Write(System.Text.Encoding.UTF8.GetBytes(format));
                    }


                    // The stream is read back from position 0 into an array of exactly its length,
                    // so CodecHeader holds nothing but the bytes just written.
                    CodecHeader = new byte[mstrm.Length];
                    mstrm.Seek(0, SeekOrigin.Begin);
                    mstrm.Read(CodecHeader, 0, (int)mstrm.Length);
                    bwrt.Close();
                    mstrm.Close();
                    // HasAudio is set only after a payload type was parsed and the codec header
                    // was built.
                    StreamState.HasAudio = true;
                }
                else
                {
                    StreamState.HasAudio = false;
                    Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
                }
            }
            else
            {
                StreamState.HasAudio = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }

        if (RequestedStreamType == RtspStreamType.MetadataOnly
            || RequestedStreamType == RtspStreamType.VideoAndMetadata
            || RequestedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            // The metadata section is located as the next "m=" after the audio media line, so
            // metadata is found only when it follows audio in the SDP.
            rVideo = new System.Text.RegularExpressions.Regex(@"m\s?=\s?audio");
            mtcVideo = rVideo.Match(br);
            br = RtspTextParser.GetFieldValue(br, mtcVideo.Value, new char[] { ' ' });
            // The search for "m=" on text that already starts after the audio line moves br to the
            // following media section.
            br = RtspTextParser.GetFieldValue(br, "m=", new char[] { ' ' });
            string res = RtspTextParser.GetFieldValue(br, "RTP/AVP", new char[] { ' ' }, new[] { '%', '?', ' ' });
            if (!string.IsNullOrEmpty(res))
            {
                // int.Parse throws if the RTP/AVP text is not a number.
                MetadataPayloadType = int.Parse(res);

                if (TrackIdsEnabled)
                    MetadataTrackUrl = "track" +
                                                   RtspTextParser.GetFieldValue(br,
                                                                                                     "trac",
                                                                                                     new[] { 'k' },
                                                                                                     new[] { '%', '?' });//trackId получаем
                MetadataControlUrl = RtspTextParser.GetFieldValue(br, "control", new[] { ':' }, new[] { '%' });
                MetadataControlUrl = MetadataControlUrl.Contains("rtsp")
                                            ? MetadataControlUrl : "";

                // HasReceived is the flag used for metadata: it drives the ResultStreamType choice
                // below.
                StreamState.HasReceived = true;
            }
            else
            {
                StreamState.HasReceived = false;
                Logger.LogError("В RTP-сообщении отсутствует информация для метадаты. Возможно, устройство не поддерживает метаданные.");
            }

        }

        // For a video-only request both flags are cleared, so the type chosen below is VideoOnly
        // even if audio or metadata was parsed earlier.
        if (RequestedStreamType == RtspStreamType.VideoOnly)
        {
            StreamState.HasAudio = false;
            StreamState.HasReceived = false;
        }

        // Фиксируем фактический тип потока
        if (StreamState.HasReceived
            && StreamState.HasAudio)
            ResultStreamType = RtspStreamType.VideoaAndAudioAndMetadata;
        else if (StreamState.HasReceived
                 && !StreamState.HasAudio)
            ResultStreamType = RtspStreamType.VideoAndMetadata;
        else if (!StreamState.HasReceived
                 && StreamState.HasAudio)
            ResultStreamType = RtspStreamType.VideoAndAudio;
        else if (!StreamState.HasReceived
                 && !StreamState.HasAudio)
            ResultStreamType = RtspStreamType.VideoOnly;
        // The four branches above cover every combination of the two flags and each one picks a
        // type that includes video, so StartStreaming always builds a video receiver after a
        // successful parse.
        return true;
    }


    /// <summary>
    /// Метод разбора ответа на SETUP.
    /// </summary>
    /// <param name="message">Сообщение от сервера</param>
    /// <param name="isWebcam">Признак вебкамеры</param>
    public override bool ParseSetupResponse(string message, bool isWebcam)
    {
        // Время ответа на keep-alive запросы?
        string timeout = RtspTextParser.GetFieldValue(message, "timeout", new char[] { '=' });
        // A missing timeout gives 15 seconds; a non-numeric value makes int.Parse throw.
        if (string.IsNullOrEmpty(timeout))
            TimeoutSeconds = 15;
        else
            TimeoutSeconds = int.Parse(timeout);

        // Получаем сессию для отправки ее обратно при PLAY
        SessionId = RtspTextParser.GetFieldValue(message, "Session", new char[] { ':' }, new[] { ';', '\n', '\r' });
        // The Session value ends at ';' or line end, so a suffix such as ";timeout=60" is not part
        // of the id; without an id the SETUP check fails.
        if (string.IsNullOrEmpty(SessionId))
            return false;

        // Получаем порты для видео, интересны всегда, что бы RTP-сообщения отправить
        InterleavedStartChannel = RtspTextParser.GetFieldValue(message, "interleaved", new char[] { '=' }, new[] { '-' });
        // Interleaved channels are tried first and client_port is the fallback; for
        // "interleaved=0-1" the start lookup reads between '=' and '-' and the end lookup between
        // '-' and ';' or line end.
        if (InterleavedStartChannel == string.Empty)
        {
            InterleavedStartChannel = RtspTextParser.GetFieldValue(message, "client_port", new char[] { '=' }, new[] { '-' });
            if (InterleavedStartChannel == string.Empty)
                return false;
        }
        // Only string.Empty triggers the client_port fallback here, while the audio and metadata
        // parsers use IsNullOrEmpty.
        InterleavedEndChannel = RtspTextParser.GetFieldValue(message, "interleaved", new char[] { '-' }, new[] { ';', '\n', '\r' });
        if (InterleavedEndChannel == string.Empty)
        {
            InterleavedEndChannel = RtspTextParser.GetFieldValue(message, "client_port", new char[] { '-' }, new[] { ';', '\n', '\r' });
            if (InterleavedEndChannel == string.Empty)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Метод разбора ответа на SETUP для аудио.
    /// </summary>
    /// <param name="message">Сообщение от сервера</param>
    /// <param name="isWebcam">Признак вебкамеры</param>
    public override bool ParseTransportPorts(string message, bool isWebcam)
    {
        // Same two-step lookup as for video, with the pair stored for the audio receiver in
        // StartStreaming.
        SecondInterleavedStart = RtspTextParser.GetFieldValue(message, "interleaved", new char[] { '=' }, new[] { '-' });
        if (string.IsNullOrEmpty(SecondInterleavedStart))
        {
            SecondInterleavedStart = RtspTextParser.GetFieldValue(message, "client_port", new char[] { '=' }, new[] { '-' });
            if (string.IsNullOrEmpty(SecondInterleavedStart))
                return false;
        }
        // Either end value failing both lookups makes the audio SETUP check return false.
        SecondInterleavedEnd = RtspTextParser.GetFieldValue(message, "interleaved", new char[] { '-' }, new[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(SecondInterleavedEnd))
        {
            SecondInterleavedEnd = RtspTextParser.GetFieldValue(message, "client_port", new char[] { '-' }, new[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(SecondInterleavedEnd))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Метод разбора ответа на SETUP для метаданных.
    /// </summary>
    /// <param name="message">Сообщение от сервера</param>
    /// <param name="isWebcam">Признак вебкамеры</param>
    public override bool ValidateTransport(string message, bool isWebcam)
    {
        // Same lookup again, with the pair stored for the metadata receiver; both values must
        // later fit in a byte for StartStreaming.
        ThirdInterleavedStart = RtspTextParser.GetFieldValue(message, "interleaved", new char[] { '=' }, new[] { '-' });
        if (string.IsNullOrEmpty(ThirdInterleavedStart))
        {
            ThirdInterleavedStart = RtspTextParser.GetFieldValue(message, "client_port", new char[] { '=' }, new[] { '-' });
            if (string.IsNullOrEmpty(ThirdInterleavedStart))
                return false;
        }
        ThirdInterleavedEnd = RtspTextParser.GetFieldValue(message, "interleaved", new char[] { '-' }, new[] { ';', '\n', '\r' });
        if (string.IsNullOrEmpty(ThirdInterleavedEnd))
        {
            ThirdInterleavedEnd = RtspTextParser.GetFieldValue(message, "client_port", new char[] { '-' }, new[] { ';', '\n', '\r' });
            if (string.IsNullOrEmpty(ThirdInterleavedEnd))
                return false;
        }
        return true;
    }
}
