using MideDor.DevCon.GallaDor.Basic.RTP;
using MideDor.DevCon.GallaDor.Basic.RTP.Core;
using System;
using System.Threading;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

public abstract partial class RtspClient3
{
    // параметры подключения:

    // сервер
    protected string Host;

    // порт
    protected int Port;

    // запрашиваемый путь
    protected string StreamPath;

    // использовать транспорт TCP
    protected bool UseTcpTransport;

    // разрешен повтор
    protected bool AllowRetry;

    // логин
    protected string UserName;

    // пароль
    protected string Password;

    // тип аутентификации
    protected AuthenticationType AuthType;

    /// <summary><para>
    /// Состояние RTSP-сессии.
    /// </para></summary>
    protected RtspSessionInfo State;

    /// <summary><para>
    /// Прием медиаданных с камеры.
    /// </para></summary>
    public abstract void ReceiveMedia(
        // приемник видеопотока
        System.Action<byte[], bool> videoHandler,
        // обработчик полученного аудиопотока
        System.Action<byte[], bool> audioHandler,
        // приемник метаданных
        System.Action<byte[], bool> metadataHandler,
        // "обработчик принятого звука"
        System.Action<byte[]> soundHandler,
        // "механизм завершения отдельной нити"
        CancellationToken cancellationToken);

    // абстрактные функции, реализация которых отличается для разных
        // типов камер

    /// <summary><para>
    /// Отправление запроса камере по протоколу RTSP.
    /// </para></summary>
    /// <param name="request">запрос</param>
    /// <param name="commandType">"тип команды RTSP"</param>
    /// <returns>получилось</returns>
    protected abstract bool SendRequest(
        // запрос
        string request,
        // "тип команды RTSP"
        RtspCommandType commandType);

    /// <summary><para>
    /// Прием ответа камеры по протоколу RTSP.
    /// </para></summary>
    /// <param name="timeout">
    /// Время ожидания (в милисекундах) ответа камеры.
    /// </param>
    /// <param name="commandType">
    /// "Тип команды RTSP", на которую ожидается ответ
    /// </param>
    /// <returns>
    /// Ответ камеры.
    /// </returns>
    protected abstract string ReceiveResponse(
            int timeout,
            RtspCommandType commandType);

    /// <summary><para>
    /// Готовность к установлению соединения.
    /// </para></summary>
    /// <returns>получилось</returns>
    protected abstract bool IsReady();

    // запросы:

    /// <summary><para>
    /// Создает команду OPTIONS для посылки по протоколу RTSP.
    /// </para></summary>
    /// <returns>команда OPTIONS для посылки</returns>
    protected abstract string BuildOptionsRequest();

    /// <summary><para>
    /// Разбирает ответ камеры на команду OPTIONS.
    /// </para></summary>
    /// <param name="response">
    /// Данные ответа камеры на посланный запрос.
    /// </param>
    /// <returns>получилось</returns>
    protected abstract bool ParseOptionsResponse(
        string response);

    /// <summary><para>
    /// Создает команду DESCRIBE для посылки по протоколу RTSP.
    /// </para></summary>
    /// <returns>команда DESCRIBE для посылки</returns>
    protected abstract string BuildDescribeRequest();

    /// <summary><para>
    /// Разбирает ответ камеры на команду DESCRIBE.
    /// </para></summary>
    /// <param name="response">
    /// Данные ответа камеры на посланный запрос.
    /// </param>
    /// <returns>получилось</returns>
    protected abstract bool ParseDescribeResponse(
        string response);

    /// <summary><para>
    /// Создает команду SETUP для посылки по протоколу RTSP.
    /// При этом инициализирует видеопоток.
    /// </para></summary>
    /// <returns>команда SETUP для посылки</returns>
    protected abstract string BuildSetupVideoRequest();

    /// <summary><para>
    /// Разбирает ответ камеры на команду SETUP.
    /// При этом инициализирует видеопоток.
    /// </para></summary>
    /// <param name="response">
    /// Данные ответа камеры на посланный запрос.
    /// </param>
    /// <returns>получилось</returns>
    protected abstract bool ParseSetupVideoResponse(
        string response);

    /// <summary><para>
    /// Создает команду SETUP для посылки по протоколу RTSP.
    /// При этом инициализирует аудиопоток.
    /// </para></summary>
    /// <returns>данные для отправки по протоколу связи</returns>
    protected abstract string BuildSetupAudioRequest();

    /// <summary><para>
    /// Разбирает ответ камеры на команду SETUP.
    /// При этом инициализирует аудиопоток.
    /// </para></summary>
    /// <param name="response">
    /// Данные ответа камеры на посланный запрос.
    /// </param>
    /// <returns>получилось</returns>
    protected abstract bool ParseSetupAudioResponse(
        string response);

    /// <summary><para>
    /// Создает команду SETUP для посылки по протоколу RTSP.
    /// При этом инициализирует метаданные.
    /// </para></summary>
    /// <returns>команда SETUP для посылки</returns>
    protected abstract string BuildSetupMetadataRequest();

    /// <summary><para>
    /// Разбирает ответ камеры на команду SETUP.
    /// При этом инициализирует метаданные.
    /// </para></summary>
    /// <param name="response">
    /// Данные ответа камеры на посланный запрос.
    /// </param>
    /// <returns>получилось</returns>
    protected abstract bool ParseSetupMetadataResponse(
        string response);

    /// <summary><para>
    /// Создает команду PLAY для посылки по протоколу RTSP.
    /// </para></summary>
    /// <returns>команда PLAY для посылки</returns>
    protected abstract string BuildPlayRequest();

    /// <summary><para>
    /// Разбирает ответ камеры на команду PLAY.
    /// </para></summary>
    /// <param name="response">
    /// Данные ответа камеры на посланный запрос
    /// </param>
    /// <returns>получилось</returns>
    protected abstract bool ParsePlayResponse(
        string response);

    /// <summary><para>
    /// Создает команду TEARDOWN для посылки по протоколу RTSP.
    /// </para></summary>
    /// <returns>команда TEARDOWN для посылки</returns>
    protected abstract string BuildTeardownRequest();

    /// <summary><para>
    /// Разбирает ответ камеры на команду TEARDOWN.
    /// </para></summary>
    /// <param name="response">
    /// Данные ответа камеры на посланный запрос
    /// </param>
    /// <returns>получилось</returns>
    protected abstract bool ParseTeardownResponse(
        string response);
}
