/*
 * Receives an RTSP stream over UDP using RtspResponseParser2 as the response parser. Each
 * Parse*Response override first runs the base check and then lets the parser extract SDP media,
 * session or transport data. Start turns the negotiated stream type into a list of MediaTrack
 * requests. It hands any parsed codec config data to the video callback, then connects the UDP
 * clients created during SETUP to the server ports and starts a ReceiveWorker thread per track.
 * Start blocks until those threads end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MideDor.DevCon.GallaDor.Basic.RTP.Core;
using System.Net.Sockets;
using System.Threading;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

/// <summary>
/// Класс, поддерживающий UDP-соединение с IP-камерой
/// </summary>
public class RtspReceiverWithCodecHeader : RtspReceiverBase
{
    public RtspReceiverWithCodecHeader(string address, string port, NetworkStreamType streamType, 
        string mediaUri, int keepAliveInterval, string login, 
        bool useTcp, bool parserOption, bool digitalCamera)
        : base(address, port, streamType, mediaUri, 
                      keepAliveInterval, login, useTcp, digitalCamera)
    {
        // The parser is installed after the base constructor runs. Every parse override and Start
        // read it through RtspMethods.
        RtspMethods = new RtspResponseParser2();
        RtspMethods.Address = address;
        RtspMethods.Port = port;
        RtspMethods.ParserOption = parserOption;
        RtspMethods.RequestedStreamType = streamType;
    }

    // Выполняется парсинг ответов от сервера

    protected override bool ParseDescribeResponse(string response)
    {
        // The parser runs only when the base parse accepts the response. A base rejection returns
        // false without touching the parser.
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
        // Video is added before audio. So for VideoAndAudio app[0] is video and app[1] is audio,
        // while for AudioOnly app[0] is the audio track.
        List<MediaTrack> app = new List<MediaTrack>();

        // Данные видео присылаются
        if (RtspMethods.StreamType == NetworkStreamType.VideoAndAudio
            || RtspMethods.StreamType == NetworkStreamType.VideoOnly)
        {
            MediaTrack request = new MediaTrack(0, 1, RtspMethods.VideoChannel,
                    null, false, videoCallback, packetCallback);
            app.Add(request);
            // Config data reaches the video callback with the flag true before any packet arrives,
            // and only when it is longer than 4 bytes. A null array or a 4-byte array is skipped.
            if (RtspMethods is RtspResponseParser2
                && ((RtspResponseParser2)RtspMethods).ConfigData != null && ((RtspResponseParser2)RtspMethods).ConfigData.Length > 4)
                videoCallback(((RtspResponseParser2)RtspMethods).ConfigData, true);
        }

        // Данные аудио присылаются
        if (RtspMethods.StreamType == NetworkStreamType.VideoAndAudio
            || RtspMethods.StreamType == NetworkStreamType.AudioOnly)
        {
            MediaTrack request = new MediaTrack(0, 1, RtspMethods.AudioChannel,
                    null, false, audioCallback, packetCallback);
            app.Add(request);
        }

        // The list is empty only when StreamType is none of the three handled values, and that
        // case throws.
        if (app.Count > 0)
        {
            if (RtspMethods.StreamType == NetworkStreamType.VideoAndAudio)
            {
                // Запускается поток приема видео
                videoThread = StartVideoThread(app[0]);
                // Запускается поток приема аудио
                audioThread = StartAudioThread(app[1]);
                // wait for the termination of video and audio receiving threads
                videoThread.Join();
                // Both threads are started before either Join, so video and audio are received in
                // parallel. The caller of Start stays blocked until both workers finish.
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
        // The parameter arrives as Object and must be a MediaTrack, or the cast throws.
        MediaTrack request = (MediaTrack)s;
        // Подключение к серверу и формирование пакета данных
        audioClient.Client.ReceiveTimeout = 15000;
        // This relies on CreateAudioSetupRequest having created audioClient. After the 15000 ms
        // timeout is set, a blocking receive that waits that long fails with a SocketException.
        // Connect fixes the server's audio port as the default remote endpoint.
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
        // This needs videoClient from CreateVideoSetupRequest and VideoServerPort from the parsed
        // transport response, so SETUP and its parsing must come before Start.
        videoClient.Connect(Host, RtspMethods.VideoServerPort);
        // Начало приема данных
        ReceiveWorker worker = new ReceiveWorker(videoClient, request);

        return worker.Start();
    }
}
