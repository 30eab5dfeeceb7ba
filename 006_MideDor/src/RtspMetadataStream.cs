using Gardalor.Config;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Класс, представляющий видеопоток получаемый по RTSP TCP от видеосервера
/// </summary>
public class RtspMetadataStream : RtspClient
{
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="userName">Имя пользователя</param>
    /// <param name="password">Пароль</param>
    /// <param name="networkStreamType">Тип сетевого потока</param>
    /// <param name="strHost">Хост</param>
    /// <param name="iPort">Порт</param>
    /// <param name="strLive">Канал</param>
    /// <param name="verificationToken">Флаг наличия верификации</param>
    /// <param name="useLastCS">Использовать для подключения ЦС</param>
    /// <param name="useUDP">Использовать UDP для подключения</param>
    /// <param name="useLastIndex">Использвоать последний час</param>
    /// <param name="useAnyCSHost">Использовать любые доступные ресурсы ЦС</param>
    /// <param name="autoReconnect">Автоматическое переподключение</param>
    /// <param name="useCutLastCharHost">Отрезать последние символы в экземпляре</param>
    public RtspMetadataStream(string userName, string password,
        NetworkStreamType networkStreamType,
        string strHost,
        int iPort,
        string strLive,
        bool verificationToken,
        bool useLastCS,
        bool useUDP,
        bool useLastIndex,
        bool useAnyCSHost,
        bool autoReconnect,
        bool useCutLastCharHost)
        : base(userName, password, networkStreamType, strHost, iPort, strLive, verificationToken, useCutLastCharHost)
    {
        // RtspSessionParser7 must be the concrete type, because StartStreaming casts Session back
        // to it to read ConfigData.
        Session = new RtspSessionParser7();
        Session.IsSecure = false;
        Session.FirmwareVersion = userName;
        Session.Manufacturer = password;
        Session.IsAuthenticated = useLastCS;
        Session.AutoReconnect = autoReconnect;
        Session.IsEnabled = useLastIndex;
        Session.TransportType = networkStreamType;
        Session.IsLoggedIn = useUDP;
        Session.Options = default(FlagSet);
        Session.UseAnyHost = useAnyCSHost;
        Session.Location = string.Format("rtsp://{0}:{1}{2}", strHost, iPort, Path);
    }

    /// <summary>
    /// Проверка ответа на запрос OPTIONS
    /// </summary>
    /// <param name="response">Ответ сервера</param>
    /// <returns>Корректен или нет</returns>
    protected override bool IsOptionsResponseValid(string response)
    {
        if (!base.IsOptionsResponseValid(response))
            return false;

        return true;
    }

    /// <summary>
    /// Разбор ответа на запрос DESCRIBE
    /// </summary>
    /// <param name="response">Ответ сервера</param>
    /// <returns>Корректен или нет</returns>
    protected override bool ParseDescribeResponse(string response)
    {
        if (!base.ParseDescribeResponse(response))
            return false;

        // The session step runs only after the base DESCRIBE parse succeeds.
        return Session.TryLogin(response, false);
    }

    /// <summary>
    /// Разбор ответа на запрос SETUP видеоканала
    /// </summary>
    /// <param name="response">Ответ сервера</param>
    /// <returns>Корректен или нет</returns>
    protected override bool ParseSetupVideoResponse(string response)
    {
        if (!base.ParseSetupVideoResponse(response))
            return false;

        // A false result from the session fails the video SETUP step.
        return Session.ProbeCapabilities(response, false);
    }

    /// <summary>
    /// Разбор ответа на запрос SETUP аудиоканала
    /// </summary>
    /// <param name="response">Ответ сервера</param>
    /// <returns>Корректен или нет</returns>
    protected override bool ParseSetupAudioResponse(string response)
    {
        if (!base.ParseSetupAudioResponse(response))
            return false;

        // A false result from the session fails the audio SETUP step.
        return Session.OpenControlChannel(response, false);
    }

    /// <summary>
    /// Разбор ответа на запрос SETUP канала метаданных
    /// </summary>
    /// <param name="response">Ответ сервера</param>
    /// <returns>Корректен или нет</returns>
    protected override bool ParseSetupMetadataResponse(string response)
    {
        if (!base.ParseSetupMetadataResponse(response))
            return false;

        // A false result from the session fails the metadata SETUP step.
        return Session.NegotiateTransport(response, false);
    }

    /// <summary>
    /// Запуск захвата видеопотока
    /// </summary>
    /// <param name="pCameraConnectionLossCommand">Обработчик видеоданных</param>
    /// <param name="pCameraConnectionRestoreCommand">Обработчик аудиоданных</param>
    /// <param name="pCameraDisconnectedCommand">Обработчик метаданных</param>
    /// <param name="pCameraNewDataCommand">Общая команда для всех каналов потока</param>
    /// <param name="ct">Токен окончания захвата видеопотока</param>
    public override void StartStreaming(Action<byte[], bool> pCameraConnectionLossCommand, Action<byte[], bool> pCameraConnectionRestoreCommand, Action<byte[], bool> pCameraDisconnectedCommand, Action<byte[]> pCameraNewDataCommand, CancellationToken ct)
    {
        var ssrcList = new System.Collections.Generic.List<PendingFrame>();

        if (Session.FallbackTransportType == NetworkStreamType.VideoAndAudio
                || Session.FallbackTransportType == NetworkStreamType.VideoOnly
                || Session.FallbackTransportType == NetworkStreamType.VideoaAndAudioAndMetadata
                || Session.FallbackTransportType == NetworkStreamType.VideoAndMetadata)
        {
            // Convert.ToByte limits the channel numbers to 0 to 255 and turns a null string into
            // 0.
            var rtspVideoMediaStream = new PendingFrame(
                    Convert.ToByte(this.Session.Hostname),
                    Convert.ToByte(this.Session.Username),
                    this.Session.PayloadTypeVideo,
                    null,
                    false,
                    pCameraConnectionLossCommand,
                    pCameraNewDataCommand);

            ssrcList.Add(rtspVideoMediaStream);

            // Config is passed on only when it holds more than 4 bytes, so a 4-byte or shorter
            // block is never sent. It is sent with the flag true, before Run starts.
            if ((Session as RtspSessionParser7).ConfigData != null
                && (Session as RtspSessionParser7).ConfigData.Length > 4)
                pCameraConnectionLossCommand((Session as RtspSessionParser7).ConfigData, true);
        }

        if (Session.FallbackTransportType == NetworkStreamType.VideoAndAudio
            || Session.FallbackTransportType == NetworkStreamType.AudioOnly)
        {
            var rtspAudioMediaStream = new PendingFrame(
                                          Convert.ToByte(this.Session.SessionKey),
                                          Convert.ToByte(this.Session.Password),
                                          this.Session.PayloadTypeAudio,
                                          null,
                                          false,
                                          pCameraConnectionRestoreCommand,
                                          pCameraNewDataCommand);

            ssrcList.Add(rtspAudioMediaStream);
        }

        // Metadata is received only for the two transport types that include it.
        if (Session.FallbackTransportType == NetworkStreamType.VideoaAndAudioAndMetadata
           || Session.FallbackTransportType == NetworkStreamType.VideoAndMetadata)
        {
            var rtspMetadataMediaStream = new PendingFrame(
                                            Convert.ToByte(this.Session.DeviceModel),
                                            Convert.ToByte(this.Session.DeviceSerial),
                                            this.Session.PayloadTypeMetadata,
                                            null,
                                            false,
                                            pCameraDisconnectedCommand,
                                            pCameraNewDataCommand);

            ssrcList.Add(rtspMetadataMediaStream);
        }


        // An empty channel list is treated as a startup failure.
        if (ssrcList.Count > 0)
        {
            // Reading and writing use the same stream from a single TCP connection.
            var rtspStreamTCP = new RtspReceiver(
                                                       tcpClient.GetStream(),
                                                       tcpClient.GetStream(),
                                                       ssrcList,
                                                       Session);

            rtspStreamTCP.Run(ct);

        }
        else
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");


    }
}
