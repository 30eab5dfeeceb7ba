using System;
using System.Linq;
using System.Net.Sockets;
using Basic;
using MideDor.DevCon.Acumen.Basic.RTP.Core;
using EHAPI = ResponseParser;

public abstract class DistributionNative : RtspClientBase14
{
    /// <summary>
    /// Сокет GET-соединения (посылка GET-запроса и прием ответов камеры)
    /// </summary>
    protected TcpClient _requestClient = null;
    /// <summary>
    /// Сокет POST-соединения (передача запросов камере)
    /// </summary>
    protected TcpClient PostConnection = null;
    /// <summary>
    /// Признак используемой версии протокола HTTP при туннелировании RTSP
    /// </summary>
    protected string HttpVersionPrefix = "HTTP/1.";

    /// <summary>
    /// Инициализация класса дистрибутива
    /// </summary>
    /// <param name="codec">Используемый кодек</param>
    /// <param name="protocol">Используемый протокол</param>
    /// <param name="strType">Используемый тип потока</param>
    /// <param name="URL">Путь расположения потока камеры</param>
    /// <param name="port">Порт подключения к камере</param>
    /// <param name="login">Логин для доступа к потоку данных камеры</param>
    /// <param name="enableBuffer">Признак обработки полученных данных</param>
    /// <param name="enableSession">Признак использования сессий</param>
    public DistributionNative(string codec, string protocol, RtspStreamType strType, string URL, int port, string login, bool enableBuffer, bool enableSession)
        : base(codec, protocol, strType, URL, port, login, enableBuffer, enableSession)
    {
    }

    #region [Абстрактные методы]
    /// <summary>
    /// Завершение сессии
    /// </summary>
    /// <returns>Результат завершения сессии</returns>
    public override bool CloseConnections()
    {
        // The base class is closed first and its result is kept, so a failure in either socket
        // below only lowers the result to false and never skips closing the other socket.
        bool isReturn = base.CloseConnections();
        try
        {
            if (_requestClient != null)
            {
                // Timeouts of 1 ms keep Close from waiting long on a camera that no longer
                // answers.
                _requestClient.SendTimeout = 1;
                _requestClient.ReceiveTimeout = 1;
                _requestClient.Close();
                // The fields are cleared so later calls see no socket and SendRequest and
                // ReadResponse return their failure values instead of using a closed client.
                _requestClient = null;
            }
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "");
            isReturn = false;
        }
        try
        {
            if (PostConnection != null)
            {
                PostConnection.SendTimeout = 1;
                PostConnection.ReceiveTimeout = 1;
                PostConnection.Close();
                PostConnection = null;
            }
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "");
            isReturn = false;
        }

        return isReturn;
    }
    /// <summary>
    /// Подключение к камере для получения нового потока данных
    /// </summary>
    /// <returns>Результат подключения к камере</returns>
    protected override bool OpenTunnel()
    {
        try
        {
            // The session cookie is a new Guid for each tunnel; it ties the GET and POST connections
            // of one tunnel together, so both requests must carry the same idSess.
            string idSess = Guid.NewGuid().ToString("N");

            // Создание сокета GET-соединения
            _requestClient = SocketFactory.CreateClient(UseTcp, AutoReconnect);
            // Создание сокета POST-соединения
            PostConnection = SocketFactory.CreateClient(UseTcp, AutoReconnect);

            // Формируем запрос к камере
            string requestGet = string.Format("GET {0} {1}1\r\nx-sessioncookie: {2}\r\nUser-Agent: {3}\r\nHost: {4}:{5}\r\nConnection: Keep-Alive\r\nAccept: application/x-rtsp-tunnelled\r\n" +
                "Pragma: no-cache\r\nCache-Control: no-cache\r\n" + (string.IsNullOrEmpty(UserName) && string.IsNullOrEmpty(Password) ? "" : "Authorization: Basic {6}\r\n") + "\r\n",
                Path, HttpVersionPrefix, idSess, ClientInfo.UserAgent, Host, Port, BitConverterHelper.ToBase64Ascii(String.Format("{0}:{1}", UserName, Password)));
            // Content-Length is a fixed large value (with a trailing space) rather than a real
            // length, because the POST body is an open-ended stream of base64 RTSP requests
            // written over the life of the tunnel.
            string requestPost = string.Format("POST {0} {1}1\r\nContent-Type: "
                + "application/x-rtsp-tunnelled\r\nx-sessioncookie: {2}\r\nContent-Length: {3}\r\nUser-Agent: {4}\r\nHost: {5}\r\nConnection: Keep-Alive\r\n" +
                "Pragma: no-cache\r\nCache-Control: no-cache\r\n" + (string.IsNullOrEmpty(UserName) && string.IsNullOrEmpty(Password) ? "" : "Authorization: Basic {6}\r\n") + "\r\n",
                Path, HttpVersionPrefix, idSess, "32767 ", ClientInfo.UserAgent, Host, BitConverterHelper.ToBase64Ascii(String.Format("{0}:{1}", UserName, Password)));


            // Открытие соединения
            _requestClient.Connect(Host, Port);

            // Посылаем GET-запрос
            if (!SendRequest(requestGet, RtspCommandType.Init1))
            {
                Logger.Log("Неудача при посылке GET-запроса камере.");
                // Every failure path returns false rather than throwing; sockets already created
                // are left for CloseConnections to release.
                return false;
            }
            // Читаем GET-ответ
            string answerGet;
            // The GET reply must be read and checked before the POST connection is opened, so the
            // camera has registered the session cookie on the GET side when the POST arrives.
            if ((answerGet = ReadResponse(ReceiveTimeout, RtspCommandType.Init1)) == null)
            {
                Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                return false;
            }
            // Анализ кода ответа камеры на GET-запрос
            string responseCodeString = EHAPI.GetFieldValue(answerGet, HttpVersionPrefix, new char[] { ' ' }, new char[] { ' ' });
            // The code after HttpVersionPrefix is parsed as an integer; a non-numeric field makes
            // Convert.ToInt32 throw, which the outer catch turns into a false result instead of a
            // crash.
            if (responseCodeString == String.Empty || Convert.ToInt32(responseCodeString) != 200) // 'ОK'
            {
                return false;     //  Не тот код ответа
            }
            // Открытие соединения
            PostConnection.Connect(Host, Port);
            // Посылаем POST-запрос
            if (!SendRequest(requestPost, RtspCommandType.Init2))
            {
                Logger.Log("Неудача при посылке POST-запроса камере.");
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "");
            return false;
        }
    }
    /// <summary>
    /// Отправка запроса
    /// </summary>
    /// <param name="request">Запрос</param>
    /// <param name="commandType">Тип отправляемого запроса</param>
    /// <returns>Результат отправки запроса</returns>
    protected override bool SendRequest(string request, RtspCommandType commandType)
    {
        try
        {
            // Only the Init1 (GET) request goes over the GET socket; every other command type,
            // including all RTSP requests, is written to the POST socket.
            if (commandType == RtspCommandType.Init1)
            {
                // GetStream throws on a client that is not connected; the catch below reports that
                // as a send failure.
                if (_requestClient != null && _requestClient.GetStream() != null)
                {
                    return RtspClientBase14.SendData(_requestClient.GetStream(), request, commandType);
                }
            }
            else
            {
                if (PostConnection != null && PostConnection.GetStream() != null)
                {
                    return RtspClientBase14.SendData(PostConnection.GetStream(), request, commandType);
                }
            }
            return false;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при посылки данных камере при установлении соединения.");
            return false;
        }
    }
    /// <summary>
    /// Получение ответа от камеры
    /// </summary>
    /// <param name="timeout">Время ожидания ответа</param>
    /// <param name="commandType">Тип отправленного запроса</param>
    /// <returns>Полученный ответ</returns>
    protected override string ReadResponse(int timeout, RtspCommandType commandType)
    {
        try
        {
            // Responses always come back on the GET connection, whatever command type was sent,
            // since in the tunnel the POST side carries requests only.
            if (_requestClient != null && _requestClient.GetStream() != null)
            {
                return RtspClientBase14.ReceiveData(_requestClient.GetStream(), HeaderTerminator, timeout, commandType);
            }
            return null;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
            return null;
        }
    }
    /// <summary>
    /// Формирование OPTIONS-запроса
    /// </summary>
    /// <returns>Запрос в кодировке Base64</returns>
    protected override string BuildOptionsRequest()
    {
        // Создаем OPTIONS-запрос
        string sSetOp = string.Format("OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}" +
        "\r\nSession: {2}\r\nAuthorization: Basic {3}\r\n\r\n", SessionData.CSeq++, ClientInfo.UserAgent, SessionData.SessionId, BitConverterHelper.ToBase64Ascii(String.Format("{0}:{1}", UserName, Password)));
        // Every RTSP request is returned base64-encoded because the tunnel carries it as the body
        // of the POST connection.
        return BitConverterHelper.ToBase64Ascii(sSetOp);
    }
    /// <summary>
    /// Анализ ответа на OPTIONS-запрос
    /// </summary>
    /// <param name="answerCamera">Ответ камеры</param>
    /// <returns>Результат анализа ответа камеры</returns>
    protected override bool CheckOptionsResponse(string answerCamera)
    {
        // Анализ кода ответа камеры на OPTIONS-запрос
        string responseCodeString = EHAPI.GetFieldValue(answerCamera, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (responseCodeString == String.Empty || Convert.ToInt32(responseCodeString) != 200) // 'ОK'
        {
            return false;     //  Не тот код ответа
        }
        return true;
    }
    /// <summary>
    /// Формирование DESCRIBE-запроса
    /// </summary>
    /// <returns>Запрос в кодировке Base64</returns>
    protected override string BuildDescribeRequest()
    {
        string sSetDesc = "";
        // Без авторизации
        if (AuthMode == AuthenticationType.None)
        {
            // CSeq is incremented as the request is built, so building a request that is never
            // sent still consumes a sequence number.
            sSetDesc = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}" +
                "\r\nAccept: application/sdp\r\n\r\n", Host, Path, SessionData.CSeq++, ClientInfo.UserAgent);
        }
        else
        {
            // Формирование строки Authorization
            string AuthorizationStr;
            // Авторизация с варинтом Basic
            if (AuthMode == AuthenticationType.Basic)
            {
                AuthorizationStr = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(UserName, Password);
            }
                // Авторизация с вариантом Digest без qop
            else if (AuthMode == AuthenticationType.DigestWithoutQop)
            {
                // The Digest response depends on the method name, so each request passes its own
                // method ("DESCRIBE", "SETUP", "PLAY", "TEARDOWN") with the same stored challenge.
                AuthorizationStr = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, SessionData.CredInfo.Realm, SessionData.CredInfo.Nonce, "DESCRIBE", SessionData.CredInfo.Uri, "");
            }
                // Авторизация с вариантом Digest с qop
            else
            {
                AuthorizationStr = "";
            }
            sSetDesc = string.Format("DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}" +
                "\r\nAuthorization: {4}\r\nAccept: application/sdp\r\n\r\n", Host, Path, SessionData.CSeq++, ClientInfo.UserAgent, AuthorizationStr);

        }
        return BitConverterHelper.ToBase64Ascii(sSetDesc);
    }
    /// <summary>
    /// Анализ ответа на DESCRIBE-запрос
    /// </summary>
    /// <param name="answerCamera">Ответ камеры</param>
    /// <returns>Результат анализа ответа камеры</returns>
    protected override bool CheckDescribeResponse(string answerCamera)
    {
        // Анализ кода ответа камеры на DESCRIBE-запрос
        string responseCodeString = EHAPI.GetFieldValue(answerCamera, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        // A 401 still returns false, but first records the authentication scheme the camera asks
        // for, so the caller can rebuild DESCRIBE with an Authorization header and retry.
        if (responseCodeString != "" && Convert.ToInt32(responseCodeString) == 401) // 'Not Authorized'
        {
            // Basic is checked first, so a challenge naming both Basic and Digest ends up as
            // Basic.
            if (answerCamera.Contains("Basic"))            // Вариант 'Basic'
            {
                AuthMode = AuthenticationType.Basic;
            }
            else if (answerCamera.Contains("Digest") && !answerCamera.Contains("qop"))  // Вариант 'Digest без qop'
            {
                AuthMode = AuthenticationType.DigestWithoutQop;
                // Only the Digest-without-qop case keeps the challenge; later builders read Realm,
                // Nonce and Uri from it, so DigestWithoutQop must not be set without this object.
                SessionData.CredInfo = new DigestAuthChallenge(answerCamera, @"rtsp://" + Host + Path);
            }
            else if (answerCamera.Contains("Digest") && answerCamera.Contains("qop"))   // Вариант 'Digest с qop'
            {
                // For Digest with qop no challenge is stored and the request builders send an
                // empty Authorization value.
                AuthMode = AuthenticationType.DigestWithQop;
            }
            return false;
        }
        else if (responseCodeString == String.Empty || Convert.ToInt32(responseCodeString) != 200) // 'ОK'
        {
            return false;     //  Не тот код ответа
        }
        return true;
    }
    /// <summary>
    /// Формирование SETUP-запроса (без идентификатора сессии)
    /// </summary>
    /// <returns>Запрос в кодировке Base64</returns>
    protected override string BuildSetupRequest()
    {
        string sSetUp = "";
        // Базовый адрес для формирования управляющей ссылки
        string baseUrl = SessionData.ContentBaseUrl;
        // Управляющая ссылка: заданная явно или составленная из базового адреса
        string controlAddress = SessionData.VideoControlUrl == "" ? baseUrl + (baseUrl.Substring(baseUrl.Length - 1) == "/" ? SessionData.VideoTrackId : "/" + SessionData.VideoTrackId) : SessionData.VideoControlUrl;
        // Без авторизации
        if (AuthMode == AuthenticationType.None)
        {
            sSetUp = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\n" +
                "User-Agent: {2}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n", controlAddress, SessionData.CSeq++, ClientInfo.UserAgent);
        }
        else
        {
            // Формирование строки Authorization
            string AuthorizationStr;
            // Авторизация с варинтом Basic
            if (AuthMode == AuthenticationType.Basic)
            {
                AuthorizationStr = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(UserName, Password);
            }
                // Авторизация с вариантом Digest без qop
            else if (AuthMode == AuthenticationType.DigestWithoutQop)
            {
                AuthorizationStr = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, SessionData.CredInfo.Realm, SessionData.CredInfo.Nonce, "SETUP", SessionData.CredInfo.Uri, "");
            }
                // Авторизация с вариантом Digest с qop
            else
            {
                AuthorizationStr = "";
            }
            sSetUp = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\n" +
                "User-Agent: {2}\r\nAuthorization: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n", controlAddress, SessionData.CSeq++, ClientInfo.UserAgent, AuthorizationStr);
        }
        return BitConverterHelper.ToBase64Ascii(sSetUp);
    }
    /// <summary>
    /// Анализ ответа на SETUP-запрос (1)
    /// </summary>
    /// <param name="answerCamera">Ответ камеры</param>
    /// <returns>Результат анализа ответа камеры</returns>
    protected override bool CheckSetupResponse(string answerCamera)
    {
        // Анализ кода ответа камеры на 1-ый SETUP-запрос
        string responseCodeString = EHAPI.GetFieldValue(answerCamera, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (responseCodeString == String.Empty || Convert.ToInt32(responseCodeString) != 200) // 'ОK'
        {
            return false;     //  Не тот код ответа
        }
        return true;
    }
    /// <summary>
    /// Формирование SETUP-запроса с идентификатором сессии
    /// </summary>
    /// <returns>Запрос в кодировке Base64</returns>
    protected override string BuildSessionSetupRequest()
    {
        string sSetUp = "";
        // Базовый адрес для формирования управляющей ссылки
        string baseUrl = SessionData.ContentBaseUrl;
        // Управляющая ссылка: заданная явно или составленная из базового адреса
        string controlAddress = SessionData.AudioControlUrl == "" ? baseUrl + (baseUrl.Substring(baseUrl.Length - 1) == "/" ? SessionData.AudioTrackId : "/" + SessionData.AudioTrackId) : SessionData.AudioControlUrl;
        // Без авторизации
        if (AuthMode == AuthenticationType.None)
        {
            // This and later requests carry the session id returned by the camera, so they are
            // only valid after the first SETUP has succeeded.
            sSetUp = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\n" +
                "User-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n", controlAddress, SessionData.CSeq++, SessionData.SessionId, ClientInfo.UserAgent);
        }
        else
        {
            // Формирование строки Authorization
            string AuthorizationStr;
            // Авторизация с варинтом Basic
            if (AuthMode == AuthenticationType.Basic)
            {
                AuthorizationStr = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(UserName, Password);
            }
                // Авторизация с вариантом Digest без qop
            else if (AuthMode == AuthenticationType.DigestWithoutQop)
            {
                AuthorizationStr = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, SessionData.CredInfo.Realm, SessionData.CredInfo.Nonce, "SETUP", SessionData.CredInfo.Uri, "");
            }
                // Авторизация с вариантом Digest с qop
            else
            {
                AuthorizationStr = "";
            }
            sSetUp = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\n" +
                "User-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n", controlAddress, SessionData.CSeq++, SessionData.SessionId, ClientInfo.UserAgent, AuthorizationStr);
        }
        return BitConverterHelper.ToBase64Ascii(sSetUp);
    }
    /// <summary>
    /// Анализ ответа на SETUP-запрос с идентификатором сессии
    /// </summary>
    /// <param name="answerCamera">Ответ камеры</param>
    /// <returns>Результат анализа ответа камеры</returns>
    protected override bool CheckSessionSetupResponse(string answerCamera)
    {
        // Анализ кода ответа камеры на SETUP-запрос
        string responseCodeString = EHAPI.GetFieldValue(answerCamera, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (responseCodeString == String.Empty || Convert.ToInt32(responseCodeString) != 200) // 'ОK'
        {
            return false;     //  Не тот код ответа
        }
        return true;
    }
    /// <summary>
    /// Формирование второго SETUP-запроса с идентификатором сессии
    /// </summary>
    /// <returns>Запрос в кодировке Base64</returns>
    protected override string BuildSecondSetupRequest()
    {
        string sSetUp = "";
        // Базовый адрес для формирования управляющей ссылки
        string baseUrl = SessionData.ContentBaseUrl;
        // Управляющая ссылка: заданная явно или составленная из базового адреса
        string controlAddress = SessionData.MetadataControlUrl == "" ? baseUrl + (baseUrl.Substring(baseUrl.Length - 1) == "/" ? SessionData.MetadataTrackId : "/" + SessionData.MetadataTrackId) : SessionData.MetadataControlUrl;
        // Без авторизации
        if (AuthMode == AuthenticationType.None)
        {
            sSetUp = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\n" +
                "User-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n", controlAddress, SessionData.CSeq++, SessionData.SessionId, ClientInfo.UserAgent);
        }
        else
        {
            // Формирование строки Authorization
            string AuthorizationStr;
            // Авторизация с варинтом Basic
            if (AuthMode == AuthenticationType.Basic)
            {
                AuthorizationStr = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(UserName, Password);
            }
                // Авторизация с вариантом Digest без qop
            else if (AuthMode == AuthenticationType.DigestWithoutQop)
            {
                AuthorizationStr = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, SessionData.CredInfo.Realm, SessionData.CredInfo.Nonce, "SETUP", SessionData.CredInfo.Uri, "");
            }
                // Авторизация с вариантом Digest с qop
            else
            {
                AuthorizationStr = "";
            }
            sSetUp = string.Format("SETUP {0} RTSP/1.0\r\nCSeq: {1}\r\nSession: {2}\r\n" +
                "User-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n", controlAddress, SessionData.CSeq++, SessionData.SessionId, ClientInfo.UserAgent, AuthorizationStr);
        }
        return BitConverterHelper.ToBase64Ascii(sSetUp);
    }
    /// <summary>
    /// Анализ ответа на второй SETUP-запрос
    /// </summary>
    /// <param name="answerCamera">Ответ камеры</param>
    /// <returns>Результат анализа ответа камеры</returns>
    protected override bool CheckSecondSetupResponse(string answerCamera)
    {
        // Анализ кода ответа камеры на 2-ой SETUP-запрос
        string responseCodeString = EHAPI.GetFieldValue(answerCamera, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (responseCodeString == String.Empty || Convert.ToInt32(responseCodeString) != 200) // 'ОK'
        {
            return false;     //  Не тот код ответа
        }
        return true;
    }
    /// <summary>
    /// Формирование PLAY-запроса
    /// </summary>
    /// <returns>Запрос в кодировке Base64</returns>
    protected override string BuildPlayRequest()
    {
        string sSetPlay = "";
        // Без авторизации
        if (AuthMode == AuthenticationType.None)
        {
            // PLAY asks for playback from the start of the stream with an open end range.
            sSetPlay = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}" + "\r\nRange: npt=0.000-\r\nSession: {3}\r\n\r\n", SessionData.ContentBaseUrl, SessionData.CSeq++, ClientInfo.UserAgent, SessionData.SessionId);
        }
        else
        {
            // Формирование строки Authorization
            string AuthorizationStr;
            // Авторизация с варинтом Basic
            if (AuthMode == AuthenticationType.Basic)
            {
                AuthorizationStr = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(UserName, Password);
            }
                // Авторизация с вариантом Digest без qop
            else if (AuthMode == AuthenticationType.DigestWithoutQop)
            {
                AuthorizationStr = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, SessionData.CredInfo.Realm, SessionData.CredInfo.Nonce, "PLAY", SessionData.CredInfo.Uri, "");
            }
                // Авторизация с вариантом Digest с qop
            else
            {
                AuthorizationStr = "";
            }
            sSetPlay = string.Format("PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}" +
                "\r\nRange: npt=0.000-\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n", SessionData.ContentBaseUrl, SessionData.CSeq++, ClientInfo.UserAgent, AuthorizationStr, SessionData.SessionId);
        }
        return BitConverterHelper.ToBase64Ascii(sSetPlay);
    }

    /// <summary>
    /// Анализ ответа на PLAY-запрос
    /// </summary>
    /// <param name="answerCamera">Ответ камеры</param>
    /// <returns>Результат анализа ответа камеры</returns>
    protected override bool CheckPlayResponse(string answerCamera)
    {
        // Анализ кода ответа камеры на PLAY-запрос
        string responseCodeString = EHAPI.GetFieldValue(answerCamera, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (responseCodeString == String.Empty || Convert.ToInt32(responseCodeString) != 200) // 'ОK'
        {
            return false;     //  Не тот код ответа
        }
        return true;
    }
    /// <summary>
    /// Формирование TEARDOWN-запроса
    /// </summary>
    /// <returns>Запрос в кодировке Base64</returns>
    protected override string BuildTeardownRequest()
    {
        string lastSetPlay = "";
        // Без авторизации
        if (AuthMode == AuthenticationType.None)
        {
            // TEARDOWN addresses the whole presentation by its base address and session id.
            lastSetPlay = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}" +
                "\r\nSession: {3}\r\n\r\n", SessionData.ContentBaseUrl, SessionData.CSeq++, ClientInfo.UserAgent, SessionData.SessionId);
        }
        else
        {
            // Формирование строки Authorization для TEARDOWN-запроса
            string AuthorizationStr;
            // Авторизация с варинтом Basic
            if (AuthMode == AuthenticationType.Basic)
            {
                AuthorizationStr = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(UserName, Password);
            }
                // Авторизация с вариантом Digest без qop
            else if (AuthMode == AuthenticationType.DigestWithoutQop)
            {
                AuthorizationStr = "Digest " + BasicAuthEncoder.EncodeDigest(UserName, Password, SessionData.CredInfo.Realm, SessionData.CredInfo.Nonce, "TEARDOWN", SessionData.CredInfo.Uri, "");
            }
                // Авторизация с вариантом Digest с qop
            else
            {
                AuthorizationStr = "";
            }
            lastSetPlay = string.Format("TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}" +
            "\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n", SessionData.ContentBaseUrl, SessionData.CSeq++, ClientInfo.UserAgent, AuthorizationStr, SessionData.SessionId);
        }
        return BitConverterHelper.ToBase64Ascii(lastSetPlay);
    }

    /// <summary>
    /// Анализ ответа на TEARDOWN-запрос
    /// </summary>
    /// <param name="answerCamera">Ответ камеры</param>
    /// <returns>Результат анализа ответа камеры</returns>
    protected override bool CheckTeardownResponse(string answerCamera)
    {
        // Анализ кода ответа камеры на TEARDOWN-запрос
        string responseCodeString = EHAPI.GetFieldValue(answerCamera, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
        if (responseCodeString == String.Empty || Convert.ToInt32(responseCodeString) != 200) // 'ОK'
        {
            return false;     //  Не тот код ответа
        }
        return true;
    }
    #endregion
}
