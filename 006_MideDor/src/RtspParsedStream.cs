using Gardalor.Config;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Класс, представляющий видеопоток получаемый по RTSP TCP от видеосервера
/// </summary>
public class RtspParsedStream : RtspClient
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
    public RtspParsedStream(string userName, string password,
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
        // Session is replaced before any property is set, so every assignment below goes to the
        // RtspResponseParser8 instance and not to whatever the base constructor left in Session.
        Session = new RtspResponseParser8();
        Session.IsSecure = false;
        // The credentials are stored under FirmwareVersion and Manufacturer on the session object;
        // the later steps read them from there, so the property names must not be taken at face
        // value.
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
        // Only the base check decides here; the override adds no rule of its own, so it accepts
        // exactly what the base accepts.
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

        // The session step runs only after the base parse succeeds, so it always sees a response
        // that the base has already accepted.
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

        // A false result from the session fails the video SETUP step in the same way a base
        // failure does.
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
        // Each entry in this list is one channel that the receiver will demultiplex from the
        // shared TCP stream.
        var ssrcList = new System.Collections.Generic.List<PendingFrame>();

        // FallbackTransportType is checked, not the TransportType set in the constructor, so the
        // channels built depend on what the session settled on during setup.
        if (Session.FallbackTransportType == NetworkStreamType.VideoAndAudio
                || Session.FallbackTransportType == NetworkStreamType.VideoOnly
                || Session.FallbackTransportType == NetworkStreamType.VideoaAndAudioAndMetadata
                || Session.FallbackTransportType == NetworkStreamType.VideoAndMetadata)
        {
            // int.Parse throws on a null or non-numeric channel string, so a session that did not
            // fill these fields stops streaming before the receiver starts.
            var rtspVideoMediaStream = new PendingFrame(
                    int.Parse(this.Session.Hostname),
                    int.Parse(this.Session.Username),
                    this.Session.PayloadTypeVideo,
                    FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.H264Compressor),
                    false,
                    pCameraConnectionLossCommand,
                    pCameraNewDataCommand);

            ssrcList.Add(rtspVideoMediaStream);

            // The video config is sent to the video handler first, flagged true, and before Run,
            // so the handler has its initial configuration before any frame arrives. The audio
            // config also goes to the video handler.
            pCameraConnectionLossCommand((Session as RtspResponseParser8).VideoConfigBytes, true);
            pCameraConnectionLossCommand((Session as RtspResponseParser8).AudioConfigBytes, true);
        }

        if (Session.FallbackTransportType == NetworkStreamType.VideoAndAudio
            || Session.FallbackTransportType == NetworkStreamType.AudioOnly)
        {
            var rtspAudioMediaStream = new PendingFrame(
                                          int.Parse(this.Session.SessionKey),
                                          int.Parse(this.Session.Password),
                                          this.Session.PayloadTypeAudio,
                                          null,
                                          false,
                                          pCameraConnectionRestoreCommand,
                                          pCameraNewDataCommand);

            ssrcList.Add(rtspAudioMediaStream);
        }

        if (Session.FallbackTransportType == NetworkStreamType.VideoaAndAudioAndMetadata
           || Session.FallbackTransportType == NetworkStreamType.VideoAndMetadata)
        {
            var rtspMetadataMediaStream = new PendingFrame(
                                            int.Parse(this.Session.DeviceModel),
                                            int.Parse(this.Session.DeviceSerial),
                                            this.Session.PayloadTypeMetadata,
                                            null,
                                            false,
                                            pCameraDisconnectedCommand,
                                            pCameraNewDataCommand);

            ssrcList.Add(rtspMetadataMediaStream);
        }


        // An empty list means no channel type matched FallbackTransportType; this is reported as
        // an exception rather than by returning silently.
        if (ssrcList.Count > 0)
        {
            // The same NetworkStream is passed as both arguments, so reading and writing share one
            // TCP connection.
            var rtspStreamTCP = new RtspReceiver(
                                                       tcpClient.GetStream(),
                                                       tcpClient.GetStream(),
                                                       ssrcList,
                                                       Session);

            // Run blocks until the token is cancelled or the receiver ends, so StartStreaming does
            // not return while streaming continues.
            rtspStreamTCP.Run(ct);

        }
        else
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");


    }
}
