using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using MideDor.DevCon.GallaDor.Basic.RTP.Core;

/// <summary>
/// Класс, поддерживающий UDP-соединение с IP-камерой
/// </summary>
public class UdpRtspReceiver : RtspReceiverBase
{
    /// <summary>
    /// Конструктор класса
    /// </summary>
    /// <param name="address"></param>
    /// <param name="port"></param>
    /// <param name="streamType"></param>
    /// <param name="mediaUri"></param>
    /// <param name="keepAliveInterval"></param>
    /// <param name="login"></param>
    /// <param name="useTcp"></param>
    /// <param name="parserOption"></param>
    /// <param name="digitalCamera"></param>
    public UdpRtspReceiver(string address, string port,
        NetworkStreamType streamType, string mediaUri,
        int keepAliveInterval, string login,
        bool useTcp, bool parserOption, bool digitalCamera)
        : base(address, port, streamType, mediaUri,
            keepAliveInterval, login, useTcp, digitalCamera)
    {

        // Replaces the parser set by the base. Start casts RtspMethods to RtspTrackParser, so this
        // type must be kept.
        RtspMethods = new RtspTrackParser();
        RtspMethods.Address = address;
        RtspMethods.Port = port;
        RtspMethods.ParserOption = parserOption;
        RtspMethods.RequestedStreamType = streamType;
    }

    // Выполняется парсинг ответов от сервера

    protected override bool ParseDescribeResponse(string response)
    {
        // Base parsing must pass first, and the track parser runs only after it. False from either
        // step fails the response.
        if (!base.ParseDescribeResponse(response))
            return false;
        return RtspMethods.ParseSdpMedia(response, false);
    }

    protected override bool ParseSessionResponse(string response)
    {
        if (!base.ParseSessionResponse(response))
            return false;
        return RtspMethods.ParseSession(response, false);
    }

    protected override bool ParseTransportResponse(string response)
    {
        if (!base.ParseTransportResponse(response))
            return false;
        return RtspMethods.ParseChannelIdentifiers(response, false);
    }


    // Start receiving
    public override void Start(System.Action<byte[], bool> videoCallback,
        System.Action<byte[], bool> audioCallback,
        System.Action<byte[], bool> extraCallback,
        System.Action<byte[]> packetCallback)
    {
        // Video is added before audio. With both tracks, app[0] is video and app[1] is audio; with
        // audio only, app[0] is audio.
        List<MediaTrack> app = new List<MediaTrack>();

        // Данные видео присылаются
        if (RtspMethods.StreamType == NetworkStreamType.VideoAndAudio
            || RtspMethods.StreamType == NetworkStreamType.VideoOnly)
        {
            MediaTrack request = new MediaTrack(0, 1, RtspMethods.VideoChannel,
                    null, false, videoCallback, packetCallback);
            app.Add(request);
            // SPS then PPS reach the consumer, flagged true, before any receiving thread starts.
            // The decoder therefore has its headers ahead of the first frame.
            videoCallback(((RtspTrackParser)RtspMethods).VideoSpsBytes, true);
            videoCallback(((RtspTrackParser)RtspMethods).VideoPpsBytes, true);
        }

        // Данные аудио присылаются
        if (RtspMethods.StreamType == NetworkStreamType.VideoAndAudio
            || RtspMethods.StreamType == NetworkStreamType.AudioOnly)
        {
            MediaTrack request = new MediaTrack(0, 1, RtspMethods.AudioChannel,
                    null, false, audioCallback, packetCallback);
            app.Add(request);
        }

        // The list is empty only when the stream type matches none of the three cases. Then
        // nothing starts and an exception is thrown.
        if (app.Count > 0)
        {
            // Start blocks the caller until the receiving threads end.
            if (RtspMethods.StreamType == NetworkStreamType.VideoAndAudio)
            {
                // Запускается поток приема видео
                videoThread = StartVideoThread(app[0]);
                // Запускается поток приема аудио
                audioThread = StartAudioThread(app[1]);
                // wait for the termination of video and audio receiving threads
                videoThread.Join();
                // Both threads were started before the first Join, so they run together. Start
                // returns only after both have ended.
                audioThread.Join();
            }
            else if (RtspMethods.StreamType == NetworkStreamType.VideoOnly)
            {
                videoThread = StartVideoThread(app[0]);
                videoThread.Join();
            }
            else if (RtspMethods.StreamType == NetworkStreamType.AudioOnly)
            {
                audioThread = StartAudioThread(app[0]);
                audioThread.Join();
            }
        }
        else throw new ApplicationException("Не удалось запустить прием данных по RTSP");
    }

    /// <summary>
    /// Поток получения Аудио из RTSP-потока 
    /// </summary>
    private Thread StartAudioThread(Object s)
    {
        MediaTrack request = (MediaTrack)s;
        // Подключение к серверу и формирование пакета данных
        audioClient.Client.ReceiveTimeout = 15000;
        // UDP Connect fixes the remote endpoint, so datagrams from other sources are dropped. With
        // the 15000 ms timeout set above, 15 s of silence fails the receive.
        audioClient.Connect(Host, RtspMethods.AudioServerPort);
        // Начало приема данных
        ReceiveWorker worker = new ReceiveWorker(audioClient, request);
        return worker.Start();
    }

    /// <summary>
    /// Поток получения Видео из RTSP-потока 
    /// </summary>
    private Thread StartVideoThread(Object s)
    {
        MediaTrack request = (MediaTrack)s;
        // Подключение к серверу и формирование пакета данных
        videoClient.Client.ReceiveTimeout = 15000;
        videoClient.Connect(Host, RtspMethods.VideoServerPort);
        // Начало приема данных
        ReceiveWorker worker = new ReceiveWorker(videoClient, request);

        return worker.Start();
    }
}
