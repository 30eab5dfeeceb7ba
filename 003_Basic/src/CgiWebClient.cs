using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Exceptions;
using Basic.Exceptions;

/// <summary>
/// Обработчик Cgi-запросов с помощью НТТР-клиента.
/// </summary>
public class CgiWebClient : CgiCommandExecutorBase
{
    private readonly bool _throwExceptionOnErrors;
    /// <summary>
    /// Конструктор.
    /// </summary>
    public CgiWebClient(bool throwExceptionOnErrors)
    {
        this._throwExceptionOnErrors = throwExceptionOnErrors;
    }

    /// <summary>
    /// Конструктор.
    /// </summary>
    public CgiWebClient()
    {
        this._throwExceptionOnErrors = true;
    }

    /// <summary>
    /// Получить читатель http-ответа.
    /// </summary>
    /// <param name="response">http-ответ.</param>
    /// <returns>Читатель ответа.</returns>
    private StreamReader GetResponseReader(HttpWebResponse response)
    {
        Stream stream = response.GetResponseStream();
        if (stream == null)
        {
            throw new NoNullAllowedException("responseStream");
        }

        Encoding encoding = Encoding.UTF8;
        if (!string.IsNullOrEmpty(response.CharacterSet))
        {
            try
            {
                encoding = Encoding.GetEncoding(Regex.Replace(response.CharacterSet, "\"", string.Empty));

                // Кодировка с CodePage 28591 заменяется на 1251-ую.
                if (encoding.CodePage == 28591)
                {
                    encoding = CodePages.GetEncoding(1251);
                }
            }
            catch (ArgumentException exception)
            {
                LogFacade.LogExceptionMessage(exception, string.Format("Не удалось определить кодировку из строки \"{0}\".", response.CharacterSet));
            }
        }

        return new StreamReader(stream, encoding);
    }

    /// <summary>
    /// Записать тело запроса из HTTP-команды.
    /// </summary>
    /// <param name="request">HTTP-запрос.</param>
    /// <param name="command">HTTP-команда.</param>
    public static void SetRequestBody(WebRequest request, WebRequestData command)
    {
        if (command == null)
        {
            return;
        }

        request.ContentType = command.ContentType;
        // Message must not be null, because its length is read before anything is written.
        request.ContentLength = command.Message.Length;
        Stream stream = request.GetRequestStream();
        stream.Write(command.Message, 0, command.Message.Length);
        stream.Close();
    }

    /// <summary>
    /// Скопировать cookies из http-ответа.
    /// </summary>
    private static void CopyCookies(HttpWebResponse response, List<Cookie> cookies)
    {
        if (cookies != null)
        {
            cookies.AddRange(response.Cookies.Cast<Cookie>());
        }
    }

    /// <summary>
    /// Скопировать заголовки из http-ответа.
    /// </summary>
    private static void CopyHeaders(HttpWebResponse response, Dictionary<string, string> headers)
    {
        if (headers != null)
        {
            foreach (object key in response.Headers)
            {
                // Add throws when the caller passes a dictionary that already contains one of the
                // response header names.
                headers.Add(key.ToString(), response.Headers[key.ToString()]);
            }
        }
    }

    /// <summary>
    /// Обработать http-запрос.
    /// </summary>
    /// <typeparam name="T">Тип ответа.</typeparam>
    /// <param name="handler">Обработчик http-ответа.</param>
    private T ExecuteRequest<T>(WebRequest request, WebRequestData command, Dictionary<string, string> headers, List<Cookie> cookies, Func<HttpWebResponse, T> handler) where T : class
    {
        try
        {
            try
            {
                SetRequestBody(request, command);
                using (var httpWebResponse = (HttpWebResponse)request.GetResponse())
                {
                    CopyHeaders(httpWebResponse, headers);
                    CopyCookies(httpWebResponse, cookies);
                    // A null handler gives the default, which is null for the class types allowed
                    // here.
                    return handler == null ? default(T) : handler(httpWebResponse);
                }
            }
            finally
            {
                // Abort runs after the response is disposed, including when an exception is
                // thrown, so the connection is never reused.
                request.Abort();
            }
        }
        catch (Exception exception)
        {
            // A 401 is detected by searching the exception's message (its whole text also holds the
            // stack trace, where "401" can stand by chance), and it is always thrown regardless of
            // _throwExceptionOnErrors.
            if (exception is WebException && exception.Message.Contains("401"))
            {
                throw new CgiCommandExecutorException("Ошибка авторизации", new UnauthorizedException());
            }

            LogFacade.LogExceptionMessage(exception, "Ошибка при выполнении CGI-запроса");
            if (_throwExceptionOnErrors)
            {
                throw new CgiCommandExecutorException(string.Format("Ошибка при выполнении Cgi-команды: \"{0}\"", request.RequestUri), exception);
            }
        }

        // Reached only when errors are suppressed; callers then get null.
        return default(T);
    }

    /// <summary>
    /// Выполнить (синхронно) HTTP-команду.
    /// </summary>
    /// <param name="command">HTTP-команда.</param>
    /// <param name="headers">Заголовки http-ответа.</param>
    /// <param name="cookies">Cookies из http-ответа.</param>
    /// <returns>Текст ответа.</returns>
    public override string DownloadString(WebRequest request, WebRequestData command = null, Dictionary<string, string> headers = null, List<Cookie> cookies = null)
    {
        return this.ExecuteRequest<string>(request, command, headers, cookies, this.ReadResponseText);
    }

    /// <summary>
    /// Выполнить (синхронно) HTTP-команду.
    /// </summary>
    /// <param name="command">HTTP-команда.</param>
    /// <param name="headers">Заголовки http-ответа.</param>
    /// <param name="cookies">Cookies из http-ответа.</param>
    /// <returns>Байты с ответом.</returns>
    public override byte[] DownloadBytes(WebRequest request, WebRequestData command = null, Dictionary<string, string> headers = null, List<Cookie> cookies = null)
    {
        return this.ExecuteRequest<byte[]>(request, command, headers, cookies, this.ReadResponseBytes);
    }

    /// <summary>
    /// Получить поток.
    /// </summary>
    /// <param name="command">HTTP-команда.</param>
    /// <param name="headers">Заголовки http-ответа.</param>
    /// <param name="cookies">Cookies из http-ответа.</param>
    /// <returns>Поток.</returns>
    public override Stream OpenStream(WebRequest request, WebRequestData command = null, Dictionary<string, string> headers = null, List<Cookie> cookies = null)
    {
        // Neither headers nor cookies are filled here, and the caller owns the returned stream and
        // must close it to release the response.
        SetRequestBody(request, command);
        var httpWebResponse = (HttpWebResponse)request.GetResponse();
        return httpWebResponse.GetResponseStream();
    }

    /// <summary>
    /// Обработчик http-ответа.
    /// </summary>
    /// <param name="response">http-ответ.</param>
    /// <returns>Текст ответа.</returns>
    private string ReadResponseText(HttpWebResponse response)
    {
        return GetResponseReader(response).ReadToEnd();
    }

    /// <summary>
    /// Обработчик http-ответа.
    /// </summary>
    /// <param name="response">http-ответ.</param>
    /// <returns>Байты с ответом.</returns>
    private byte[] ReadResponseBytes(HttpWebResponse response)
    {
        using (var responseStream = response.GetResponseStream())
        {
            using (var memory = new MemoryStream())
            {
                if (responseStream == null)
                {
                    throw new NoNullAllowedException("responseStream");
                }

                responseStream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }

    /// <summary>
    /// Выполнить (синхронно) HTTP-команду и получить строки ответа.
    /// </summary>
    /// <param name="command">HTTP-команда.</param>
    /// <param name="headers">Заголовки http-ответа.</param>
    /// <param name="cookies">Cookies из http-ответа.</param>
    /// <returns>Строки.</returns>
    public override List<string> ReadResponseLines(WebRequest request, WebRequestData command = null, Dictionary<string, string> headers = null, List<Cookie> cookies = null)
    {
        return this.ExecuteRequest<List<string>>(request, command, headers, cookies, this.ReadLines);
    }

    /// <summary>
    /// Выполнить (синхронно) HTTP-команду и получить заголовки http-ответа.
    /// </summary>
    /// <param name="command">HTTP-команда.</param>
    /// <returns>Заголовки http-ответа.</returns>
    public override Dictionary<string, string> GetHeaders(WebRequest request, WebRequestData command)
    {
        Dictionary<string, string> responseHeaders = new Dictionary<string, string>();
        // Headers are copied before the body is read, so the result contains them even when errors
        // are suppressed.
        ExecuteRequest<string>(request, command, responseHeaders, null, ReadResponseText);
        return responseHeaders;
    }

    /// <summary>
    /// Выполнить (синхронно) HTTP-команду и вернуть результат в виде Dictionary[string, string]
    /// </summary>
    /// <param name="command">HTTP-команда.</param>
    /// <param name="headers">Заголовки http-ответа.</param>
    /// <param name="cookies">Cookies из http-ответа.</param>
    /// <returns>Dictionary[string, string]</returns>
    public Dictionary<string, string> ParseKeyValues(WebRequest request, WebRequestData command = null, Dictionary<string, string> headers = null, List<Cookie> cookies = null)
    {
        var lines = ReadResponseLines(request, command, headers, cookies);
        if (lines == null)
        {
            return null;
        }

        var dictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        foreach (var line in lines)
        {
            // The first '=' splits the line, so "a=b=c" gives the key "a" and the value "b=c".
            int index = line.IndexOf('=');
            if (index != -1)
            {
                string name = line.Substring(0, index).Trim();
                string value = line.Substring(index + 1, line.Length - index - 1).Trim();
                // Keys are compared ignoring case, so for two lines such as "Name=1" and "name=2"
                // the last value is kept.
                dictionary[name] = value;
            }
        }

        return dictionary;
    }

    /// <summary>
    /// Обработчик http-ответа.
    /// </summary>
    /// <param name="httpWebResponse">http-ответ.</param>
    /// <returns>Список.</returns>
    private List<string> ReadLines(HttpWebResponse httpWebResponse)
    {
        var reader = GetResponseReader(httpWebResponse);
        string line = reader.ReadLine();
        var lines = new List<string>();
        while (line != null)
        {
            lines.Add(line);
            // The limit is 3000 lines; reaching the 3000th line throws, even if the response ends
            // exactly there.
            if (lines.Count == 3000)
            {
                throw new DataSizeOutOfRangeException("Слишком большой ответ на CGI-команду");
            }

            line = reader.ReadLine();
        }

        return lines;
    }
}
