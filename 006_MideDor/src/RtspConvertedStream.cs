using Gardalor.Config;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Класс, представляющий видеопоток получаемый по RTSP TCP от видеосервера
/// </summary>
public class RtspConvertedStream : RtspClient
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
    public RtspConvertedStream(string userName, string password,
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
        // This variant uses SdpMediaParser5; the remaining setup matches the other variants, so
        // any change to the property list should be made in all three.
        Session = new SdpMediaParser5();
        Session.IsSecure = false;
        Session.FirmwareVersion = userName;
        Session.Manufacturer = password;
        Session.IsAuthenticated = useLastCS;
        Session.IsEnabled = useLastIndex;
        Session.AutoReconnect = autoReconnect;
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
        // Only the base result matters here; no check is added.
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

        // The channel set follows FallbackTransportType; a type that appears in none of the three
        // conditions ends in the exception below.
        if (Session.FallbackTransportType == NetworkStreamType.VideoAndAudio
                || Session.FallbackTransportType == NetworkStreamType.VideoOnly
                || Session.FallbackTransportType == NetworkStreamType.VideoaAndAudioAndMetadata
                || Session.FallbackTransportType == NetworkStreamType.VideoAndMetadata)
        {
            // Convert.ToByte accepts only 0 to 255. A larger value throws OverflowException and
            // non-numeric text throws FormatException; a null string gives 0 instead of throwing.
            var rtspVideoMediaStream = new PendingFrame(
                    Convert.ToByte(this.Session.Hostname),
                    Convert.ToByte(this.Session.Username),
                    this.Session.PayloadTypeVideo,
                    null,
                    false,
                    pCameraConnectionLossCommand,
                    pCameraNewDataCommand);

            ssrcList.Add(rtspVideoMediaStream);
        }

        if (Session.FallbackTransportType == NetworkStreamType.VideoAndAudio
            || Session.FallbackTransportType == NetworkStreamType.AudioOnly
            || Session.FallbackTransportType == NetworkStreamType.VideoaAndAudioAndMetadata)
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


        // With no channels this throws instead of starting the receiver.
        if (ssrcList.Count > 0)
        {
            var rtspStreamTCP = new RtspReceiver(
                                                       tcpClient.GetStream(),
                                                       tcpClient.GetStream(),
                                                       ssrcList,
                                                       Session);

            // Run blocks the caller for the whole receive session on the shared TCP stream.
            rtspStreamTCP.Run(ct);

        }
        else
            throw new ApplicationException("Не удалось запустить прием данных по RTSP");
    }
}
