/*
 * Streams video, optional audio and optional camera motion metadata from a network camera over one
 * TCP connection that carries interleaved RTP. TryConnect opens the socket, sends one GET with an
 * RTSP-style Transport body, reads the reply through ReadResponse and fills Description with
 * channel numbers, codec text and stream type. StartStreaming then reads Description to build one
 * RtpChannel2 per enabled media and hands them, with the same DataStream, to an RtpReceiver that
 * calls back the video, audio and metadata handlers. CameraRtspSource sets host, port and path
 * before the shared connect, and a static helper changes the camera frame rate over HTTP.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Gardalor;
using Gardalor.Capture;
using Basic.Capture;
using Basic.Utils.Network;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.EasyN.Basic.RTP;
using MideDor.DevCon.EasyN.Basic.RTP.Core;

using Gardalor.Devices.ControlDevices;

/// <summary>
/// Connection state shared by TryConnect, StartStreaming and the receive callbacks. Description is
/// filled only by a successful TryConnect and is read by StartStreaming and the audio handler, so
/// TryConnect must succeed first. MotionAnalyzer stays null unless motion detection is enabled.
/// ProtocolVersion serves twice: with a trailing "1" it is the request version, and alone it is the
/// marker after which the reply status code is read.
/// </summary>
public abstract class RtspFrameSource2 : RtspSourceBase
{
    /// <summary>
    /// Методы, обеспечивающие RTSP работу
    /// </summary>

    //Контролы для работы с RTP
    protected TcpClient Connection = null;
    /// <summary>
    /// Taken from Connection in TryConnect; after the handshake the same stream goes to
    /// RtpReceiver, so handshake reads and RTP reads consume one byte sequence.
    /// </summary>
    protected NetworkStream DataStream = null;


    /// <summary>
    /// Разбор видеоданных на NAL-блоки
    /// </summary>
    protected NalUnitSplitter3 Keepalive = new NalUnitSplitter3();


    /// <summary>
    /// /Передача данных датчиков движения
    /// </summary>
    protected MotionDetector2 MotionAnalyzer = null;


    /// <summary>
    /// Передача данных кодеков
    /// </summary>
    protected StreamDescription Description;

    /// <summary>
    /// Префикс камер
    /// </summary>
    protected string ProtocolVersion = "HTTP/1.";

    /// <summary>
    /// Посылка текстового сообщения камере
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="message"></param>
    /// <returns></returns>
    public static bool SendText(NetworkStream stream, string message)
    {
        try
        {
            // A null stream or empty text returns false without writing, so callers see it as a
            // failed send.
            if (stream == null || string.IsNullOrEmpty(message))
                return false;

            // ASCII encoding turns any non-ASCII character into '?', so the message reaches the
            // camera unchanged only if it is plain ASCII.
            byte[] data = Encoding.ASCII.GetBytes(message);
            stream.Write(data, 0, data.Length);

            return true;
        }
        catch (Exception ex)
        {
            // Write errors are logged and turned into false instead of being thrown to the caller.
            Logger.LogException(ex, "Ошибка при посылки данных камере.");
            return false;
        }
    }

    /// <summary>
    /// Чтение ответа камеры до заданного числа разделителей
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="delimiter"></param>
    /// <param name="waitTimeout"></param>
    /// <param name="delimiterCount"></param>
    /// <returns></returns>
    public static string ReadResponse(NetworkStream stream, byte[] delimiter, int waitTimeout, int delimiterCount)
    {
        try
        {
            if (stream == null)
                return null;

            // foundCount counts delimiters already passed; searchFrom moves past each match, so
            // one match is never counted twice.
            int foundCount = 0;
            int searchFrom = 0;
            // Starts at 100 KB and doubles whenever the next read would not fit.
            byte[] buffer = new byte[102400];
            // One byte per read means the loop stops right after the byte that completes the
            // wanted delimiter, leaving later bytes unread in the stream.
            int chunk = 1;
            int position = -1;
            int total = 0;
            int read = 0;

            // Read returns 0 when the peer closes the connection, which also ends the loop.
            while ((read = stream.Read(buffer, total, chunk)) > 0)
            {
                total += read;

                while (total + chunk > buffer.Length)
                    Array.Resize<byte>(ref buffer, buffer.Length * 2);

                // After every byte the range from searchFrom to total is searched again; a
                // positive result counts as a match.
                position = ByteSequenceSearch.IndexOfSequence(buffer, delimiter, searchFrom, total);

                // The loop stops on the match that follows delimiterCount earlier ones. With count
                // 1, as TryConnect uses, the first CRLFCRLF only raises foundCount to 1, and
                // reading goes on until a second one or until data stops.
                if (position > 0 && foundCount == delimiterCount)
                    break;

                if (position > 0)
                {
                    searchFrom = position + delimiter.Length;
                    foundCount++;
                }

                //Ждем докачки данных, если их нет - заканчиваем чтение
                if (!stream.DataAvailable)
                {
                    // When no byte is waiting, wait waitTimeout ms once; if still nothing has
                    // arrived the reply is taken as complete, so a slow camera can yield a shorter
                    // reply.
                    ThreadHelper.Sleep(waitTimeout);

                    if (!stream.DataAvailable)
                        break;
                }
            }

            // Whatever was read is returned even if the wanted delimiter count was never reached;
            // null comes only from a null stream or an exception.
            return Encoding.ASCII.GetString(buffer, 0, total);
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }

    public RtspFrameSource2(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

    /// <summary>
    /// Страт среды камеры (с помощью RTSP)
    /// </summary>
    /// <returns></returns>
    protected override bool TryConnect()
    {
        // The base connect runs first; its result is ignored and this method alone decides
        // success.
        base.TryConnect();

        string setupMsg = string.Format("GET {0} {1}1\r\nUser-Agent: {2}\r\nConnection: Keep-Alive\r\nCache-Control: no-cache\r\n"
                                         + (string.IsNullOrEmpty(conParams.Login) && string.IsNullOrEmpty(conParams.Password) ? "" : "Authorization: {3} {4}\r\n")
                                         + "Content-Length: 57\r\n\r\nCseq: 1\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n"
                                         , this.ContentBase
                                         , ProtocolVersion
                                         , QueryStringBuilder.UserAgent
                                         , this.conParams.Login
                                         , this.conParams.Password);

        // Host and Port must already be set; CameraRtspSource does this before calling here.
        Connection = SocketFactory.TcpClientInitHelper(base.GetAddressFamilyOrLoopBack(), conParams.IsIpv6Enabled);
        Connection.Connect(Host, Port);
        DataStream = Connection.GetStream();

        string response = string.Empty;

        // Failures on send, read or status each log and reach the final return false, leaving
        // Connection open.
        if (SendText(DataStream, setupMsg))
        {
            if ((response = ReadResponse(DataStream, new byte[] { 13, 10, 13, 10 }, 200, 1)) != null)
            {
                // Only a status of exactly "200" is accepted; any other text, null included, goes
                // to the error log.
                string rtspVerCode = ConfigParser.ExtractValue(response, ProtocolVersion, new char[] { ' ' }, new char[] { ' ' });

                if (rtspVerCode == "200")
                {
                    Description = new SdpDescription();
                    // int.Parse throws if the line is absent or not numeric, and nothing here
                    // catches it. The audio line is parsed only when sound is on.
                    Description.VideoDataChannelFromCam = int.Parse(ConfigParser.ExtractValue(response, "m=video", new char[] { ' ' }, new char[] { ' ' }));
                    if (conParams.IsSoundOn)
                        Description.AudioDataChannelFromCam = int.Parse(ConfigParser.ExtractValue(response, "m=audio", new char[] { ' ' }, new char[] { ' ' }));
                    // hisiinterleaved holds a pair such as "=0-1;": between '=' and '-' is the
                    // even channel, between '-' and ';' the odd one. Both stay strings until
                    // StartStreaming converts them to bytes.
                    Description.EvenDataChannelIfCam = ConfigParser.ExtractValue(response, "hisiinterleaved", new char[] { '=' }, new char[] { '-' });
                    Description.OddDataChannelIfCam = ConfigParser.ExtractValue(response, "hisiinterleaved", new char[] { '-' }, new char[] { ';' });

                    if (conParams.IsSoundOn)
                    {
                        Description.RtspStreamType = RtspStreamType.VideoAndAudio;
                        Description.IndicatedStreamType = RtspStreamType.VideoAndAudio;
                        // The codec name is read between a space and '/' after "audio"; the audio
                        // handler later matches it against PCMA or G726.
                        Description.AudioCodecText = ConfigParser.ExtractValue(response, "audio", new char[] { ' ' }, new char[] { '/' });
                    }
                    else
                    {
                        Description.RtspStreamType = RtspStreamType.VideoOnly;
                        Description.IndicatedStreamType = RtspStreamType.VideoOnly;
                    }

                    //Проверка на активный канал МД
                    if (conParams.IsCamMDEnabled)
                    {
                        // MotionAnalyzer is created only here, and the metadata stream types are
                        // set only in this branch, so OnCamMDReceivedEvent can use it without a
                        // null check.
                        MotionAnalyzer = new MotionDetector2(new Action<Rect[]>(OnMdObjGenerated), new Action(RaiseMDEvent));

                        // Metadata is added on top of the sound choice: VideoAndAudio becomes the
                        // audio-plus-metadata type, VideoOnly becomes VideoAndMetadata.
                        if (Description.RtspStreamType == RtspStreamType.VideoAndAudio)
                        {
                            Description.RtspStreamType = RtspStreamType.VideoaAndAudioAndMetadata;
                            Description.IndicatedStreamType = RtspStreamType.VideoaAndAudioAndMetadata;
                        }
                        else
                        {
                            Description.RtspStreamType = RtspStreamType.VideoAndMetadata;
                            Description.IndicatedStreamType = RtspStreamType.VideoAndMetadata;

                        }
                    }


                    // Clears splitter state from any earlier session before streaming starts.
                    Keepalive.Reset();

                    return true;
                }

                // A non-200 status leaves the if and reaches the final return false.
                Logger.LogError("При попытке установить соединение пришёл ответ с кодом: " + rtspVerCode);

            }
            else
                Logger.LogError("Неудача при приеме ответа с камеры.");
        }
        else
            Logger.LogError("Неудача при посылке сообщения камере по протоколу.");

        return false;
    }

    /// <summary>
    /// Стоп среды камеры (с помощью RTP) 
    /// </summary>
    protected override void CloseConnection()
    {
        if (Connection != null)
        {
            //Сделанно ради ускорения закрытия сокетов при отключении программы (как альтернативный вариант при выходе по таймауту)
            Connection.SendTimeout = 1;
            Connection.ReceiveTimeout = 1;
            Connection.Close();

            // Null tells a later CloseConnection that no socket is held, so a second call does
            // nothing.
            Connection = null;
        }
    }

    /// <summary>
    /// Запуск приема данных от камеры
    /// </summary>
    protected override void StartStreaming()
    {
        // Channels are collected per media: video for the four video types, audio for the three
        // types with audio, metadata for the two types with metadata.
        List<RtpChannel2> receivers = new List<RtpChannel2>();

        if (Description.IndicatedStreamType == RtspStreamType.VideoAndAudio ||            //видео и аудио от камеры, 
            Description.IndicatedStreamType == RtspStreamType.VideoOnly ||                //камера может поддерживать только видео
            Description.IndicatedStreamType == RtspStreamType.VideoaAndAudioAndMetadata ||
            Description.IndicatedStreamType == RtspStreamType.VideoAndMetadata)
        {
            // Convert.ToByte parses the channel strings from the reply; a missing or non-numeric
            // value, or one over 255, throws here.
            RtpChannel2 receiveRTP = new RtpChannel2(Convert.ToByte(Description.EvenDataChannelIfCam),
                                                     Convert.ToByte(Description.OddDataChannelIfCam),
                                                     Description.VideoDataChannelFromCam,
                                                     null,
                                                     false,
                                                     _OnCamVideoReceivedEventH264);

            receivers.Add(receiveRTP);
        }

        if (Description.IndicatedStreamType == RtspStreamType.VideoAndAudio ||             //видео и аудио от камеры, 
            Description.IndicatedStreamType == RtspStreamType.AudioOnly||
            Description.IndicatedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)                 //камера может поддерживать только аудио
        {
            RtpChannel2 receiveRTP = new RtpChannel2(Convert.ToByte(Description.AudioEvenDataChannelIfCam),
                                                     Convert.ToByte(Description.AudioOddDataChannelIfCam),
                                                     Description.AudioDataChannelFromCam,
                                                     null,
                                                     false,
                                                     _OnCamAudioReceivedEvent);

            receivers.Add(receiveRTP);

        }

        if (Description.IndicatedStreamType == RtspStreamType.VideoAndMetadata ||          //Если включен модуль обработки СОД
            Description.IndicatedStreamType == RtspStreamType.VideoaAndAudioAndMetadata)
        {
            RtpChannel2 receiveRTP = new RtpChannel2(Convert.ToByte(Description.MDEvenDataChannelIfCam),
                                                     Convert.ToByte(Description.MDOddDataChannelIfCam),
                                                     Description.MDDataChannelFromCam,
                                                     null,
                                                     false,
                                                     OnCamMDReceivedEvent);

            receivers.Add(receiveRTP);
        }

        // Every type TryConnect assigns includes video, so after a successful TryConnect the list
        // is never empty; the exception covers any other type.
        if (receivers.Count > 0)
        {
            //Стартуем цикл приема кадров от камеры асинхронно 
            RtpReceiver req = new RtpReceiver(DataStream,
                                              receivers,
                                              Description);

            req.RunAsynFrameReceiver();
        }
        else
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
    }

    /// <summary>
    /// Видяо данные
    /// </summary>
    /// <param name="b"></param>
    /// <param name="isEvenPacket"></param>
    private void _OnCamVideoReceivedEventH264(byte[] b, bool isEvenPacket)
    {
        if(b == null || b.Length == 0)
            return;


        // An even-flagged packet resets the assembler and FrameIndex before its bytes are
        // appended, so its bytes begin a fresh assembly instead of extending the previous one.
        if (isEvenPacket)
        {
            Assembler.Reset(StreamId, ref FrameIndex);
        }

        Assembler.ApppendRtpFramePartsToH264Nal(b, 0, b.Length, false, StreamId, ref FrameIndex);
    }

    /// <summary>
    /// Аудио данные
    /// </summary>
    /// <param name="b"></param>
    /// <param name="isEven"></param>
    private void _OnCamAudioReceivedEvent(byte[] b, bool isEven)
    {
        if (b == null || b.Length == 0)
            return;


        // The codec is chosen by substring of AudioCodecText, PCMA first; any other codec text
        // throws from inside the receive callback.
        if (Description.AudioCodecText.Contains("PCMA"))
        {
            // The first 4 bytes are dropped and the rest is G.711 A-law, one byte per sample: a
            // 164-byte packet gives 160 samples, 20 ms at 8 kHz. Packets must hold at least 4
            // bytes.
            byte[] arr = new byte[b.Length - 4];
            Array.Copy(b, 4, arr, 0, arr.Length);

            RawG711AFrame audioData = new RawG711AFrame(ReferencedBytes.CreateReferencedBytesFrom(arr));
            // The frame goes to the shared audio buffer first, then subscribers get the same
            // object.
            FrameProviderBase2.putSoundDataToAudioFramesBuffer(audioData);

            RaiseAudioArrivedEvent(audioData);

        }
        else if (Description.AudioCodecText.Contains("G726"))
        {
            // G726 packets are passed whole, at 8000 Hz with big-endian bit order.
            RawG726Frame audioData = new RawG726Frame(ReferencedBytes.CreateReferencedBytesFrom(b), 8000, GBitOrder.BigEndian);
            FrameProviderBase2.putSoundDataToAudioFramesBuffer(audioData);

            RaiseAudioArrivedEvent(audioData);

        }
        else
            throw new Exception("Неизвестный тип аудиокодека: " + Description.AudioCodecText);
    }

    /// <summary>
    /// Обработка приема данных МД
    /// </summary>
    /// <param name="b"></param>
    /// <param name="isEven"></param>
    private void OnCamMDReceivedEvent(byte[] b, bool isEven)
    {
        if (b == null || b.Length == 0)
            return;

        // The payload goes straight to MotionAnalyzer, built in TryConnect with OnMdObjGenerated
        // and RaiseMDEvent as its callbacks.
        MotionAnalyzer.GenerateMdObjFromHCI_SODbaseLine(b);
    }

}

/// <summary>
/// Derives Host, Port, Path and ContentBase from the connection parameters, then runs the shared
/// connect.
/// </summary>
public class CameraRtspSource : RtspFrameSource2
{
    public CameraRtspSource(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) { }

    #region USE TCP - RTP

    /// <summary>
    /// Страт среды камеры
    /// </summary>
    /// <returns></returns>
    protected override bool TryConnect()
    {
        // The address may carry a port; the whole address and "80" are passed as fallbacks for the
        // host and port parts.
        Host = NetworkAddressHelper.GetAdrrFromAdrrContiner(this.conParams.Address, AddressPart.AddrPart, this.conParams.Address);
        // int.Parse throws on a non-numeric port part.
        Port = int.Parse(NetworkAddressHelper.GetAdrrFromAdrrContiner(this.conParams.Address, AddressPart.PortPart, "80"));

        // Any stream type other than Main or Sub keeps the previous Path.
        if (subParams.StreamType == StreamTypes.Main)
        {
            Path = GetMainStreamPath();
        }
        else if (subParams.StreamType == StreamTypes.Sub)
        {
            Path = GetSubStreamPath();
        }

        ContentBase = string.Format("http://{0}:{1}{2}"
                                    , Host
                                    , Port
                                    , Path);

        return base.TryConnect();
    }

    protected override string GetMainStreamPath()
    {
        // 11 serves the main stream, 12 in GetSubStreamPath the sub stream.
        return "/livestream/11?action=play&media=video_audio_data";
    }

    protected override string GetSubStreamPath()
    {
        return "/livestream/12?action=play&media=video_audio_data";
    }

    /// <summary>
    /// установка параметров камеры
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="subParams"></param>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential myCreds = new NetworkCredential(conParams.Login, conParams.Password);

        string devAddrString = NetworkAddressHelper.GetAdrrFromAdrrContiner(conParams.Address, AddressPart.AddrPart, conParams.Address);
        int devPort = int.Parse(NetworkAddressHelper.GetAdrrFromAdrrContiner(conParams.Address, AddressPart.PortPart, "80"));

        string streamCamAddress = null;

        string resp = null;

        //Основной поток или вспомогательный
        string strChanNumb = null;
        // Channel digit: "1" for Main, "2" for every other stream type.
        if (subParams.StreamType == StreamTypes.Main)
        {
            strChanNumb = "1";
        }
        else
        {
            strChanNumb = "2";
        }

        //Меняем настройки потоков камеры по фпс
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            // Uses the raw Address, port included, and appends the digit to "01"; e.g. the main
            // stream at 15 fps sends -chn=011&-fps=15.
            streamCamAddress = string.Format("http://{0}/web/cgi-bin/hi3510/param.cgi?cmd=setvencattr&-chn=01{1}&-fps={2}"
                                                , conParams.Address
                                                , strChanNumb
                                                , subParams.LiveFrameRate);  

            // Sent with Login and Password as credentials; the reply text is only logged.
            resp = HttpHelper3.GetJsonForReguestedCamAddress(myCreds, streamCamAddress);

            // Logged through LogError whether or not the change worked.
            Logger.LogError("Смена фпс."
                                         + Environment.NewLine + "Запрос: " + streamCamAddress
                                         + Environment.NewLine + "Ответ: "
                                         + Environment.NewLine + resp);
        }
    }


    #endregion //TCP

}
