using System;
using System.Collections.Generic;
using Gardalor.Config;
using MideDor.DevCon.ZalraRex.Basic.RTP.Core;
// The channel record and the interleaved reader (stream + channel list, one read loop) are the built PendingFrameRecord/InterleavedPacketReader3.
using RtpFrameBuffer3 = PendingFrameRecord;
using UniversalRTPDataReceiverNorrilin = InterleavedPacketReader3;

/// <summary>
/// Создание объекта RTSP, с данным классом работают камеры с поддержкой PCM u-law и H264.
/// </summary>
public class RtspRawClient : RtspHttpTunnelClient2
{
    #region Конструктор
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="host">Хост камеры</param>
    /// <param name="port">Порт камеры</param>
    public RtspRawClient(string host, string port, RtspStreamType streamType, string cameraHost, int cameraPort, string cameraRequest, bool useNat, bool LoadDataWithReceivePCM)
        : base(host, port, streamType, cameraHost, cameraPort, cameraRequest, useNat, LoadDataWithReceivePCM)
    {
        // SdpTrackPortParser is used here, and unlike the frame client nothing casts it back, so
        // no SPS or PPS bytes are sent ahead of the data.
        sessionState = new SdpTrackPortParser();
        sessionState.RequestedStreamType = streamType;
        // The control URL is built from the camera host, port and request path, and is then used
        // by the video SETUP.
        sessionState.ControlUrl = string.Format(@"rtsp://{0}:{1}{2}", cameraHost, cameraPort, cameraRequest);
    }

    /// <summary>
    /// Проверка результата выполнения Describe (RTSP)
    /// </summary>
    /// <param name="stringResult">Результат выполнения</param>
    /// <returns>Статус операции</returns>
    protected override bool ParseDescribeResponse(string stringResult)
    {
        if (!base.ParseDescribeResponse(stringResult))
        {
            return false;
        }

        // The SDP body fills in track ids, payload types and the detected stream type used by
        // SetFrameCallbacks.
        return sessionState.ParseMediaDescription(stringResult, true);
    }

    /// <summary>
    /// Проверка результата выполнения Setup для видеодорожки (RTSP)
    /// </summary>
    /// <param name="stringResult">Результат выполнения</param>
    /// <returns>Статус операции</returns>
    protected override bool ParseSetupVideoResponse(string stringResult)
    {
        if (!base.ParseSetupVideoResponse(stringResult))
        {
            return false;
        }

        // The video SETUP reply supplies the session id that the audio SETUP and PLAY must send.
        return sessionState.ParseSessionResponse(stringResult, true);
    }

    /// <summary>
    /// Проверка результата выполнения Setup (только аудио) (RTSP)
    /// </summary>
    /// <param name="stringResult">Результат выполнения</param>
    /// <returns>Статус операции</returns>
    protected override bool ParseSetupAudioResponse(string stringResult)
    {
        if (!base.ParseSetupAudioResponse(stringResult))
        {
            return false;
        }

        // The audio SETUP reply supplies the secondary interleaved channel numbers used for the
        // PCM buffer.
        return sessionState.ParseTransportHeader(stringResult, true);
    }
    #endregion

    #region Реализация обменов с сервером RTSP Describe/SetUp/Play/Pause/TearDown

    /// <summary>
    /// Чтение потока данных H264 и PCM и вызов события приема блока данных
    /// </summary>
    /// <param name="action_H264">Вызов события приема блока данных H264</param>
    /// <param name="action_PCM">Вызов события приема блока данных PCM</param>
    public override void SetFrameCallbacks(Action<byte[], bool> action_H264, Action<byte[], bool> action_PCM)
    {
        var clients = new List<RtpFrameBuffer3>();
        //запускаем поток приема и обработки RTP видео-данных только в том случае когда требуется
        if (sessionState.DetectedStreamType == RtspStreamType.VideoAndAudio || sessionState.DetectedStreamType == RtspStreamType.VideoOnly)
        {
            // No start-code prefix is passed, so H.264 payloads go to the callback without one.
            // Convert.ToByte throws if a channel number is above 255.
            RtpFrameBuffer3 clientH264 = new RtpFrameBuffer3(
                Convert.ToByte(sessionState.RtpChannelRange),
                Convert.ToByte(sessionState.RtcpChannelRange),
                sessionState.VideoPayloadType,
                null,
                false,
                action_H264);
            clients.Add(clientH264);
        }

        //запускаем поток приема и обработки RTP аудио-данных только в том случае когда требуется
        if (sessionState.DetectedStreamType == RtspStreamType.VideoAndAudio || sessionState.DetectedStreamType == RtspStreamType.AudioOnly)
        {
            RtpFrameBuffer3 clientPCM = new RtpFrameBuffer3(
                Convert.ToByte(sessionState.SecondaryRtpChannelRange),
                Convert.ToByte(sessionState.SecondaryRtcpChannelRange),
                sessionState.AudioPayloadType,
                null,
                false,
                action_PCM);
            clients.Add(clientPCM);
        }

        if (clients.Count > 0)
        {
            // Interleaved RTP is read from the GET connection, where the tunnel returns all data.
            var th = new UniversalRTPDataReceiverNorrilin(_gettcpClient.GetStream(), clients);
            th.ReadInterleavedFrames(System.Threading.CancellationToken.None);
        }
        else
        {
            // Thrown when the SDP detected neither video nor audio, so there is no stream to read.
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
        }
    }
    #endregion
}
