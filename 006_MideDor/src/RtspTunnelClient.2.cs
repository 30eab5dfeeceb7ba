using System.Collections.Generic;
using System.Threading;
using System;
using RtpStreamParameters = PendingFrameRecord;
using InterleavedPacketReader2 = InterleavedPacketReader3;
using System.Net.Sockets;
using Gardalor;
using Gardalor.Config;
using Gardalor.Video;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;

/// <summary>
/// Класс для обслуживания одной камеры (mobotix).
/// </summary>
public class RtspTunnelClient : RtspTunnelClientBase
{
    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="serverAddress">Адрес TV-сервера.</param>
    /// <param name="cameraId">Идентификатор камеры.</param>
    /// <param name="streamType">Тип видео-потока.</param>
    /// <param name="cameraAddress">Адрес камеры.</param>
    /// <param name="cameraPort">Порт камеры.</param>
    /// <param name="streamPath">ID потока на камере.</param>
    /// <param name="useDesktopCredentials">Использовать для подключения к камере данные учетной записи с настольного ПК.</param>
    /// <param name="verbose">Флаг. Если установлен, то в лог выводится служебная информация.</param>
    public RtspTunnelClient
        (
            string serverAddress,
            string cameraId,
            RtspStreamType streamType,
            string cameraAddress,
            int cameraPort,
            string streamPath,
            bool useDesktopCredentials,
            bool verbose
        )
        : base(serverAddress, cameraId, streamType, cameraAddress, cameraPort, streamPath, useDesktopCredentials, verbose)
    {
        // The generic parser is used because this client does not read SPS or PPS bytes.
        StreamState = new GenericSdpParser();
        StreamState.RequestedStreamType = streamType;
        StreamState.ControlUrl = string.Format("rtsp://{0}:{1}{2}", cameraAddress, cameraPort, streamPath);
    }

    /// <summary>
    /// Обработка ответа на команду DESCRIBE.
    /// </summary>
    /// <param name="response">Ответ на команду DESCRIBE.</param>
    /// <returns>false - неудача, true - успех.</returns>
    protected override bool ParseDescribeResponse(string response)
    {
        // The status check comes first. The SDP is parsed only when the reply is 200.
        if (!base.ParseDescribeResponse(response)) return false;

        // Обработка ответа на команду DESCRIBE.
        return StreamState.ParseMediaDescription(response, true);
    }

    /// <summary>
    /// Обработка ответа на команду SETUP.
    /// </summary>
    /// <param name="response">Ответ на команду SETUP.</param>
    /// <returns>false - неудача, true - успех.</returns>
    protected override bool ParseSetupVideoResponse(string response)
    {
        // The video SETUP reply supplies the session id and interleaved channels used later by
        // StartReceiving.
        if (!base.ParseSetupVideoResponse(response)) return false;

        // Обработка ответа на команду SETUP.
        return StreamState.ParseSessionTransport(response, true);
    }

    /// <summary>
    /// Обработка ответа на команду SETUP для аудио-потока.
    /// </summary>
    /// <param name="response">Ответ на команду SETUP.</param>
    /// <returns>false - неудача, true - успех.</returns>
    protected override bool ParseSetupAudioResponse(string response)
    {
        // The audio SETUP reply supplies the Setup interleaved channels used for the audio stream.
        if (!base.ParseSetupAudioResponse(response)) return false;

        // Обработка ответа на команду SETUP.
        return StreamState.ParseSetupResponse(response, true);
    }

    /// <summary>
    /// Запускает поток прослушивания входящих пакетов видео-потока с камеры. Для Mobotix-kamer.
    /// </summary>
    public override void StartReceiving(Action<byte[], bool> onVideo, Action<byte[], bool> onAudio, CancellationToken cancellationToken)
    {
        // Параметры потоков.

        List<RtpStreamParameters> streams = new List<RtpStreamParameters>();        // Параметры RTP-потоков.

        /////////////////////////////////////////////
        // Данные для подготовки инициализирующих сообщений.

        if (StreamState.NegotiatedStreamType == RtspStreamType.VideoAndAudio ||
            StreamState.NegotiatedStreamType == RtspStreamType.VideoOnly)
        {
            // Входной видео-поток.
            var vdtp = new RtpStreamParameters(Convert.ToByte(StreamState.InterleavedRtpChannel), Convert.ToByte(StreamState.InterleavedRtcpChannel), StreamState.VideoPayloadType,
                null, false, onVideo);
            // No frame start bytes are given, so video packets go to onVideo without start codes,
            // and no SPS or PPS is sent first.
            streams.Add(vdtp);
        }

        // Audio is added only if the negotiated type includes it. If the list ends up empty,
        // StartReceiving throws.
        if (StreamState.NegotiatedStreamType == RtspStreamType.VideoAndAudio ||
            StreamState.NegotiatedStreamType == RtspStreamType.AudioOnly)
        {
            // Входной аудио-поток.
            var au = new RtpStreamParameters(Convert.ToByte(StreamState.SetupInterleavedRtpChannel), Convert.ToByte(StreamState.SetupInterleavedRtcpChannel), StreamState.AudioPayloadType,
                null, false, onAudio);
            // The channel numbers are converted with Convert.ToByte, which throws if a parsed
            // value is outside 0 to 255.
            streams.Add(au);
        }

        // Инициализация и запуск входящих пакетов видео и аудио потоков.

        if (streams.Count > 0)
        {
            // The reader uses the GET socket, because the tunnel delivers media on it. The call
            // blocks until the token is cancelled.
            InterleavedPacketReader2 reader = new InterleavedPacketReader2(GetConnection.GetStream(), streams);
            reader.ReadInterleavedFrames(cancellationToken);
        }
        else throw new System.ApplicationException("Не удалось запустить прием данных по RTSP");
    }
}
