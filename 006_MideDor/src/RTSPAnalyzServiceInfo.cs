using System;
using System.Linq;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

/// <summary>
/// Свойства, получаемые при запросах
/// </summary>
public abstract class RtspParserBase3
{
    /// <summary>
    /// Устанавливает или возвращает интерливед пакетов, который записывается в заголовки $-интерливед Транспорт.
    /// Например, 0-1 содержится в Транспорт заголовке.
    /// </summary>
    public string SessionRtpChannel = null;
    /// <summary>
    /// Устанавливает или возвращает вторичное значение интерливед пакетов, который записывается в заголовки $-интерливед Транспорт.
    /// Например, 1 для значения 0-1 в Транспорт заголовке.
    /// </summary>
    public string SessionRtcpChannel = null;
    /// <summary>
    /// Устанавливает или возвращает клиентский RTP порт из ответа на SETUP.
    /// </summary>
    public int SessionClientRtpPort;
    /// <summary>
    /// Устанавливает или возвращает клиентский RTCP порт из ответа на SETUP.
    /// </summary>
    public int SessionClientRtcpPort;
    /// <summary>
    /// Устанавливает или возвращает RTP порт сервера из ответа на SETUP.
    /// </summary>
    public int SessionServerRtpPort;
    /// <summary>
    /// Устанавливает или возвращает RTCP порт сервера из ответа на SETUP.
    /// </summary>
    public int SessionServerRtcpPort;
    /// <summary>
    /// Устанавливает или возвращает клиентский RTP порт из заголовка Транспорт.
    /// </summary>
    public int TransportClientRtpPort;
    /// <summary>
    /// Устанавливает или возвращает клиентский RTCP порт из заголовка Транспорт.
    /// </summary>
    public int TransportClientRtcpPort;
    /// <summary>
    /// Устанавливает или возвращает RTP порт сервера из заголовка Транспорт.
    /// </summary>
    public int TransportServerRtpPort;
    /// <summary>
    /// Устанавливает или возвращает RTCP порт сервера из заголовка Транспорт.
    /// </summary>
    public int TransportServerRtcpPort;
    /// <summary>
    /// Идентификатор видеотрека
    /// </summary>
    public string VideoTrackId = null;
    /// <summary>
    /// Track ids are set by ParseSessionDescription only when UseTrackIdControl is true. Each holds
    /// the whole token, such as "track2" or "audioID=1".
    /// </summary>
    public string AudioTrackId = null;
    public string MetadataTrackId = null;
    /// <summary>
    /// Filled by ParseInterleavedChannels. Holds the interleaved pair, or the client_port pair when
    /// no interleaved value is found.
    /// </summary>
    public string TransportRtpChannel = null;
    public string TransportRtcpChannel = null;
    /// <summary>
    /// Filled by ParseTransportChannels from the same Transport text as the pair above.
    /// </summary>
    public string InterleavedRtpChannel = null;
    public string InterleavedRtcpChannel = null;
    /// <summary>
    /// Идентификатор сессии
    /// </summary>
    public string SessionId = null;
    /// <summary>
    /// Layout: the length of the format name as a 4-byte little-endian int, then the name in UTF-8.
    /// For some formats the mode or bitrate text follows with no length of its own, so it runs to
    /// the end of the array.
    /// </summary>
    public byte[] AudioDecoderConfig;
    public string ExtraHeader;
    /// <summary>
    /// RTPAVP профиль для видеопакетов
    /// </summary>
    public int VideoPayloadType = 96;
    /// <summary>
    /// RTPAVP профиль для аудиопакетов
    /// </summary>
    public int AudioPayloadType = 97;
    /// <summary>
    /// RTPAVP профиль для пакетов данных
    /// </summary>
    public int MetadataPayloadType = 69;
    /// <summary>
    /// Тип RTSP потока: только видео, только аудио, видео и аудио, видео и метаданные, только метаданные.
    /// </summary>
    public RtspStreamType RequestedStreamType;
    /// <summary>
    /// Тип RTSP потока: только видео, только аудио, видео и аудио, видео и метаданные, только метаданные.
    /// </summary>
    public RtspStreamType NegotiatedStreamType;
    /// <summary>
    /// Текущая конфигурация RTSP
    /// </summary>
    public MediaStreamState3 MediaStreams = null;
    /// <summary>
    /// Текущее количество секунд сессии, указанное в заголовке timeout
    /// </summary>
    public int SessionTimeoutSeconds;
    public bool KeepAliveEnabled = false;

    public int MaxPacketSize = 0;
    public int DefaultStreamCount = 1;

    /// <summary>
    /// Устанавливает или возвращает информацию об аутентификации
    /// </summary>
    public DigestChallenge4 DigestChallenge;
    public string VideoPayloadNumber;
    /// <summary>
    /// Устанавливает или возвращает URL знаечения базы для всех контролов, заменяет rtsp-контролы
    /// </summary>
    public string ContentBase;
    public string RequestUri;
    public string SessionUrl;
    public string RtspUrl;

    public bool IsTcpTransport = false;
    public bool IsMulticast = false;
    public string ServerName;

    public bool ParseVideo = true;
    /// <summary>
    /// Устанавлиевает или возвращает значение, показывающее, что RTSP сервер отправляет управляющие трек-ID для отдельных потоков.
    /// Это требуется для взаимодействия с некоторыми серверами.
    /// </summary>
    public bool UseTrackIdControl = true;
    /// <summary>
    /// When true, ParseSessionDescription returns false for a description that has no config value
    /// after the video media line.
    /// </summary>
    public bool HasConfigField = true;
    /// <summary>
    /// These stay empty unless the control value found contains "rtsp".
    /// </summary>
    public string VideoControlUrl = "";
    public string AudioControlUrl = "";
    public string MetadataControlUrl = "";

    /// <summary>
    /// Обрабатывает ответ сервера на запрос DESCRIBE для RTSP
    /// </summary>
    /// <param name="response">Ответ сервера в виде строки.</param>
    public abstract bool ParseSessionDescription(string response, bool forHttp);
    /// <summary>
    /// Обрабатывает ответ сервера на запрос SETUP для RTSP
    /// </summary>
    /// <param name="response">Ответ сервера в виде строки.</param>
    public abstract bool ParseSetupResponse(string response, bool forHttp);
    /// <summary>
    /// Извлекает каналы интерливед или клиентские и серверные порты из ответа сервера
    /// </summary>
    /// <param name="response">Ответ сервера в виде строки.</param>
    public abstract bool ParseInterleavedChannels(string response, bool forHttp);
    /// <summary>
    /// Извлекает каналы интерливед или клиентские порты из ответа сервера
    /// </summary>
    /// <param name="response">Ответ сервера в виде строки.</param>
    public abstract bool ParseTransportChannels(string response, bool forHttp);


}

/// <summary>
/// Holds values read from an authentication header.
/// </summary>
public class DigestChallenge4
{
    public string Realm;
    public string Nonce;
    public string Method;
    public string Uri;

    public string Qop;
    public string Algorithm;
    public string Response;

    public DigestChallenge4(string header, string userName, string password)
    {
        // Realm and nonce are read as the quoted values after their keys.
        Realm = ConfigParser.ExtractValue(header, "realm=", new[] { '"' }, new[] { '"' });
        Nonce = ConfigParser.ExtractValue(header, "nonce=", new[] { '"' }, new[] { '"' });

        // Qop is read only when the header mentions it, and otherwise stays null. Its value ends
        // at a comma, at the closing quote or at the end of the line.
        if (header.Contains("qop")) 
            Qop = ReadQop(header);
        Method = userName;
        Uri = password;
    }

    private static string ReadQop(string header)
    {
        int start = header.IndexOf("qop=", StringComparison.Ordinal);
        if (start < 0) return null;
        string value = header.Substring(start + 4).TrimStart('"');
        int end = value.IndexOfAny(new[] { '"', ',', '\r', '\n' });
        return (end < 0 ? value : value.Substring(0, end)).Trim();
    }
}
