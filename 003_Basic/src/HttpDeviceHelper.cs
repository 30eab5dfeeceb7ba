/*
 * Sends HTTP GET, POST and PUT requests to devices and hands back the replies in several shapes:
 * arrays of at most 3000 lines, joined text, key-value dictionaries split at '=', parsed XML,
 * header maps, or the open reply stream. The line readers build an HttpWebRequest (GETs through
 * CreateGetRequest), attach credentials with PreAuthenticate or a ready Basic header, decode the
 * reply by its charset or, in GetLines, by a caller's encoding, and read it line by line; the text
 * and dictionary helpers are thin wrappers over them. Most public wrappers turn a WebException
 * whose text contains "401" into UnauthorizedException, let UnauthorizedException pass, and log
 * any other failure and return null, while the line readers other than GetLines and the
 * stream-with-headers helpers leave exceptions to the caller. StartRepeatingRequests runs GetLines
 * over a url list on a WorkerThread until the replies match, 15 s pass or the worker is stopped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor.IpDevices.Exceptions;
using System.Xml;

/// <summary>
/// Marked Obsolete; every member is static and the class holds no fields, so calls share nothing
/// except the per-host ServicePoint whose Expect100Continue each request switches off.
/// </summary>
[Obsolete("Устарело от 19.02.2014")]
public static class HttpDeviceHelper
{
    /// <summary>
    /// Sends a GET and returns the reply split into lines, at most 3000 of them. A WebException
    /// carrying a 401 response becomes UnauthorizedException, and any other WebException is logged
    /// and gives null, so callers must read null as a failed request. Other exceptions, such as a
    /// charset name that stays unknown, are not caught here and reach the caller. readWriteTimeout,
    /// in milliseconds, sets both the response timeout and the stream read timeout.
    /// </summary>
    public static string[] GetLines(NetworkCredential credential, string fullUrl, 
        Encoding encoding = null, bool uuAuth = false, int readWriteTimeout = 15000)
    {
        try
        {
            // The request defaults come from CreateGetRequest; only the timeout varies per call
            // here.
            var rq = CreateGetRequest(fullUrl, readWriteTimeout, false);
            if (credential != null)
            {
                // With uuAuth the Basic header is written by hand, so it goes out with the very
                // first request instead of after a server challenge. If both user name and
                // password are empty no header is added, and because the else branch is skipped
                // the request then carries no credentials at all.
                if (uuAuth)
                {
                    if (!string.IsNullOrEmpty(credential.UserName) || !string.IsNullOrEmpty(credential.Password))
                    {
                        var loginData = AuthenticationHelper.ComputeBasicAuthToken(credential.UserName, credential.Password);
                        rq.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", loginData));
                    }
                }
                else
                {
                    // PreAuthenticate lets later requests to the same URI send the Authorization
                    // header at once after a first successful exchange; the credential answers
                    // whatever scheme the server asks for.
                    rq.PreAuthenticate = true;
                    rq.Credentials = credential;
                }
            }
            // GetResponse throws WebException for statuses of 400 and above, which is how a 401
            // reaches the catch below.
            var response = (HttpWebResponse) rq.GetResponse();
            try
            {
            var stream = response.GetResponseStream();

            StreamReader reader;
            // Decoding order: an explicit encoding wins, then the reply's charset; only when both
            // are absent does the reader look for a byte order mark and otherwise read UTF-8.
            if (string.IsNullOrEmpty(response.CharacterSet) && encoding == null)
            {
                reader = new StreamReader(stream, true);
            }
            else
            {
                Encoding enc;
                if (encoding != null)
                    enc = encoding;
                else
                {
                    // A charset value sent in quotes, such as "windows-1251" with the quote marks,
                    // is not a known name, so it is retried with double and then single quotes
                    // trimmed; a name still unknown after that throws out of GetLines.
                    try
                    {
                        enc = Encoding.GetEncoding(response.CharacterSet);
                    }
                    catch (Exception)
                    {
                        enc = Encoding.GetEncoding(response.CharacterSet.Trim('"').Trim('\''));
                    }

                    // A charset that resolves to code page 28591 is read with code page 1251
                    // instead; the swap is never applied to an encoding the caller passed, since
                    // this branch runs only without one.
                    if (enc.CodePage == 28591)
                        enc = CodePages.GetEncoding(1251);
                }
                reader = new StreamReader(stream, enc);
            }

            // Lines are read until end of stream or until 3000 are held; the count check follows
            // the add, so a 5000-line reply gives exactly the first 3000 lines and the rest is
            // never read. ReadLine strips the CR, LF or CRLF endings.
            var readData = new List<string>();
            var line = reader.ReadLine();
            while (line != null)
            {
                readData.Add(line);
                line = reader.ReadLine();
                if (readData.Count == 3000) break;
            }
            // Stream and response are closed before the request is aborted; the finally closes the
            // response again, which also covers an exception thrown while reading.
            stream.Close();
            response.Close();
            rq.Abort();
            return readData.ToArray();
            }
            finally
            {
                response.Close();
            }
        }
        catch (WebException wex)
        {
            // A 401 is spotted by checking the status code of the error response.
            if (wex.Response is HttpWebResponse && ((HttpWebResponse) wex.Response).StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new UnauthorizedException();
            }
            LogFacade.LogExceptionMessage(wex, "Ошибка при посылке отправке CGI-запроса");
            // Null rather than an empty array, so callers can tell a failed request from an empty
            // reply.
            return null;
        }
    }

    /// <summary>
    /// Builds the GET used by most helpers here through WebRequestFactory and RequestSettings, then
    /// applies the shared defaults; the request is not sent yet, so callers can still add headers,
    /// cookies or credentials.
    /// </summary>
    public static HttpWebRequest CreateGetRequest(string fullUrl, int readWriteTimeout = 15000,
       bool isUserUri=false)
    {
        var httpWebRequest = (HttpWebRequest) WebRequestFactory.CreateGetRequest(new RequestSettings(fullUrl, isUserUri));
        httpWebRequest.Method = "GET";
        // KeepAlive false gives each request its own connection, closed after the reply.
        httpWebRequest.KeepAlive = false;
        httpWebRequest.Accept = "*/*";
        // The proxy is dropped only when UrlQueryBuilder.DoNotUseProxy is set; otherwise the
        // default proxy settings apply.
        if(UrlQueryBuilder.DoNotUseProxy)
            httpWebRequest.Proxy = null;
        // One value serves both timeouts: Timeout bounds GetResponse, ReadWriteTimeout bounds each
        // read of the reply stream, so a slow trickling reply can take longer in total than this
        // value.
        httpWebRequest.Timeout = readWriteTimeout;
        httpWebRequest.ReadWriteTimeout = readWriteTimeout;
        // ServicePoint is shared by every request to the same host, so this setting reaches them
        // too; it stops the client from waiting for a 100 Continue before sending a body.
        httpWebRequest.ServicePoint.Expect100Continue = false;
        return httpWebRequest;
    }

    /// <summary>
    /// Reads a whole reply body as one string; without a charset it falls back to ASCII, unlike the
    /// line readers, and an unknown charset name throws to the caller. Disposing the reader also
    /// closes the response stream, though not the response object.
    /// </summary>
    public static string ReadResponseText(HttpWebResponse response)
    {
        Stream receiveStream = response.GetResponseStream();
        string ret;
        // A null stream gives null rather than an empty string.
        if (receiveStream != null)
        {
            Encoding encode = !String.IsNullOrEmpty(response.CharacterSet) ? 
                Encoding.GetEncoding(response.CharacterSet) : Encoding.ASCII;
            using (StreamReader sr = new StreamReader(receiveStream, encode))
            {
                ret = sr.ReadToEnd();
            }
        }
        else
            return null;

        return ret;
    }

    /// <summary>
    /// Private GET used by GetText; unlike the public overload it catches nothing, so a
    /// WebException or a charset error goes straight to GetText's handlers. A CredentialCache can
    /// hold credentials per URI and scheme, and only double quotes are trimmed from a bad charset
    /// here.
    /// </summary>
    private static string[] GetLines(CredentialCache credential, string fullUrl)
    {
        var rq = CreateGetRequest(fullUrl);
        if (credential != null)
        {
            rq.PreAuthenticate = true;
            rq.Credentials = credential;
        }
        var response = (HttpWebResponse)rq.GetResponse();
        var stream = response.GetResponseStream();

        StreamReader reader;
        // This overload has no encoding parameter, so without a charset the reader looks for a
        // byte order mark and otherwise reads UTF-8.
        if (string.IsNullOrEmpty(response.CharacterSet))
        {
            reader = new StreamReader(stream, true);
        }
        else
        {
            Encoding enc;
            try
            {
                enc = Encoding.GetEncoding(response.CharacterSet);
            }
            catch (Exception)
            {
                enc = Encoding.GetEncoding(response.CharacterSet.Trim('"'));
            }

            if (enc.CodePage == 28591)
                enc = CodePages.GetEncoding(1251);

            reader = new StreamReader(stream, enc);
        }

        // The same 3000-line cap as the public overload: the break fires right after the 3000th
        // line is added.
        var readData = new List<string>();
        var line = reader.ReadLine();
        while (line != null)
        {
            readData.Add(line);
            line = reader.ReadLine();
            if (readData.Count == 3000) break;
        }
        stream.Close();
        response.Close();
        rq.Abort();
        return readData.ToArray();
    }

    /// <summary>
    /// Encodes postData with encoding and posts it as a form through PostBytesLines with its
    /// defaults: form content type, redirects followed, no cookie. A null postData or encoding
    /// throws here, before any request is made.
    /// </summary>
    private static string[] PostFormLines(NetworkCredential credential, 
        string fullUrl, string postData, Encoding encoding)
    {
        var postDataBytes = encoding.GetBytes(postData);
        return PostBytesLines(credential, fullUrl, postDataBytes, encoding);
    }

    /// <summary>
    /// Posts raw bytes and returns the reply as lines, at most 3000. Exceptions are not caught
    /// here; PostBytesText and PostFormText turn them into UnauthorizedException or null.
    /// </summary>
    private static string[] PostBytesLines(NetworkCredential credential, string fullUrl, byte[] postData, Encoding encoding,
        string contentType = "application/x-www-form-urlencoded", bool isAutoRedirect = true,
        string cookie = null)
    {
        // Built with WebRequest.Create directly, not through CreateGetRequest or RequestSettings,
        // so every default below is set by hand.
        var rq = (HttpWebRequest)WebRequest.Create(fullUrl);

        // A null or empty cookie adds no Cookie header.
        if (!string.IsNullOrEmpty(cookie))
            rq.Headers.Add(HttpRequestHeader.Cookie, cookie);

        // With isAutoRedirect false a 3xx reply is returned as is and its own body read as lines,
        // instead of the redirect being followed.
        rq.AllowAutoRedirect = isAutoRedirect;
        rq.Method = "POST";
        rq.KeepAlive = false;
        rq.Accept = "*/*";
        // ContentLength must equal the bytes written below, and every header is set before
        // GetRequestStream because request properties can no longer change once the body stream is
        // open.
        rq.ContentLength = postData.Length;
        rq.ContentType = contentType;
        if (UrlQueryBuilder.DoNotUseProxy)
            rq.Proxy = null;
        // POST and PUT here wait 30 s, twice the 15 s GET default.
        rq.Timeout = 30000;
        rq.ReadWriteTimeout = 30000;
        rq.ServicePoint.Expect100Continue = false;
        if (credential != null)
        {
            rq.PreAuthenticate = true;
            rq.Credentials = credential;
        }
        // The body stream is closed before GetResponse, so the request is complete when the reply
        // is awaited.
        var outStream = rq.GetRequestStream();
        outStream.Write(postData, 0, postData.Length);
        outStream.Close();
        var response = (HttpWebResponse)rq.GetResponse();
        try
        {
        var stream = response.GetResponseStream();

        StreamReader reader;
        // The same decoding rules as the GET reader, minus the single-quote trim.
        if (string.IsNullOrEmpty(response.CharacterSet))
        {
            reader = new StreamReader(stream, true);
        }
        else
        {
            Encoding enc;
            try
            {
                enc = Encoding.GetEncoding(response.CharacterSet);
            }
            catch (Exception)
            {
                enc = Encoding.GetEncoding(response.CharacterSet.Trim('"'));
            }

            if (enc.CodePage == 28591)
                enc = CodePages.GetEncoding(1251);

            reader = new StreamReader(stream, enc);
        }

        // Capped at 3000 lines, as in GetLines.
        var readData = new List<string>();
        var line = reader.ReadLine();
        while (line != null)
        {
            readData.Add(line);
            line = reader.ReadLine();
            if (readData.Count == 3000) break;
        }
        stream.Close();
        response.Close();
        rq.Abort();
        return readData.ToArray();
        }
        finally
        {
            response.Close();
        }
    }

    /// <summary>
    /// Метод посылки POST-запроса на выполнение команды устройству с указанной кукой в заголовке запроса
    /// и выбором кодировки при чтении ответа устройства
    /// </summary>
    /// <param name="credential">Логин + пароль</param>
    /// <param name="fullUrl">Полный адрес устройства (CGI-запрос на выполнение команды) или любой Web-адрес</param>
    /// <param name="postData">Данные в теле POST-запроса, большей части случае - пустая строка</param>
    /// <param name="encoding">Кодировка для чтения запроса</param>
    /// <param name="cookie">Куки, которая должна быть в заголовке HTTP-запроса</param>
    private static string[] PostFormCookieLines(NetworkCredential credential, string fullUrl, string postData, Encoding encoding,
        string cookie)
    {
        // Unlike the other POST helpers this one keeps the connection alive, waits 15 s instead of
        // 30 s and never drops the proxy.
        var postDataBytes = encoding.GetBytes(postData);
        var rq = (HttpWebRequest)WebRequest.Create(fullUrl);
        rq.Method = "POST";
        rq.KeepAlive = true;
        rq.Accept = "*/*";
        rq.ContentLength = postDataBytes.Length;
        rq.ContentType = "application/x-www-form-urlencoded";
        rq.Headers.Add(HttpRequestHeader.Cookie, cookie);
        rq.Timeout = 15000;
        rq.ReadWriteTimeout = 15000;
        rq.ServicePoint.Expect100Continue = false;
        if (credential != null)
        {
            rq.PreAuthenticate = true;
            rq.Credentials = credential;
        }
        var outStream = rq.GetRequestStream();
        outStream.Write(postDataBytes, 0, postDataBytes.Length);
        outStream.Close();
        // No try or finally here: an error while reading propagates to PostFormCookieText, which
        // logs it and returns null.
        var response = (HttpWebResponse)rq.GetResponse();
        var stream = response.GetResponseStream();

        StreamReader reader;
        if (string.IsNullOrEmpty(response.CharacterSet))
        {
            reader = new StreamReader(stream, true);
        }
        else
        {
            Encoding enc;
            try
            {
                enc = Encoding.GetEncoding(response.CharacterSet);
            }
            catch (Exception)
            {
                enc = Encoding.GetEncoding(response.CharacterSet.Trim('"'));
            }

            // As in the other readers, code page 28591 is read as 1251.
            if (enc.CodePage == 28591)
                enc = CodePages.GetEncoding(1251);

            reader = new StreamReader(stream, enc);
        }

        // The 3000-line cap applies here too.
        var readData = new List<string>();
        var line = reader.ReadLine();
        while (line != null)
        {
            readData.Add(line);
            line = reader.ReadLine();
            if (readData.Count == 3000) break;
        }
        stream.Close();
        response.Close();
        rq.Abort();
        return readData.ToArray();
    }

    /// <summary>
    /// Метод посылки PUT-запроса на выполнение команды устройству 
    /// с выбором кодировки при чтении ответа устройства
    /// </summary>
    /// <param name="credential">Логин + пароль</param>
    /// <param name="fullUrl">Полный адрес устройства (CGI-запрос на выполнение команды) или любой Web-адрес</param>
    /// <param name="postData">Данные в теле PUT-запроса</param>
    /// <param name="contentType">Тип контента в заголовке запроса Content-Type</param>
    /// <param name="encoding">Кодировка для чтения запроса</param>
    public static string[] PutLines(NetworkCredential credential, string fullUrl, string postData,
        string contentType, Encoding encoding)
    {
        // Same flow as PostBytesLines with method PUT: the string body is encoded with encoding
        // and sent under the caller's content type. Nothing is caught here, so PutText does the
        // error mapping.
        var postDataBytes = encoding.GetBytes(postData);
        var rq = (HttpWebRequest)WebRequest.Create(fullUrl);
        rq.Method = "PUT";
        rq.KeepAlive = false;
        rq.Accept = "*/*";
        // ContentLength counts encoded bytes, not characters: in UTF-8 a body of the single
        // character é is 2 bytes.
        rq.ContentLength = postDataBytes.Length;
        rq.ContentType = contentType;
        if (UrlQueryBuilder.DoNotUseProxy)
            rq.Proxy = null;
        rq.Timeout = 30000;
        rq.ReadWriteTimeout = 30000;
        rq.ServicePoint.Expect100Continue = false;
        if (credential != null)
        {
            rq.PreAuthenticate = true;
            rq.Credentials = credential;
        }
        var outStream = rq.GetRequestStream();
        outStream.Write(postDataBytes, 0, postDataBytes.Length);
        outStream.Close();
        // Error statuses throw from GetResponse as WebException and reach PutText.
        var response = (HttpWebResponse)rq.GetResponse();
        var stream = response.GetResponseStream();

        StreamReader reader;
        if (string.IsNullOrEmpty(response.CharacterSet))
        {
            reader = new StreamReader(stream, true);
        }
        else
        {
            Encoding enc;
            try
            {
                enc = Encoding.GetEncoding(response.CharacterSet);
            }
            catch (Exception)
            {
                enc = Encoding.GetEncoding(response.CharacterSet.Trim('"'));
            }

            if (enc.CodePage == 28591)
                enc = CodePages.GetEncoding(1251);

            reader = new StreamReader(stream, enc);
        }

        // Capped at 3000 lines.
        var readData = new List<string>();
        var line = reader.ReadLine();
        while (line != null)
        {
            readData.Add(line);
            line = reader.ReadLine();
            if (readData.Count == 3000) break;
        }
        stream.Close();
        response.Close();
        rq.Abort();
        return readData.ToArray();
    }

    /// <summary>
    /// Метод получения Cookies из заголовка HTTP-Response
    /// </summary>
    /// <param name="credential">Логин + пароль</param>
    /// <param name="fullUrl">Полный адрес устройства (CGI-запрос на выполнение команды) или любой Web-адрес</param>
    /// <param name="isCookiedData">Флаг - в заголовке HTTP-Response есть Cookies</param>
    public static string[] GetLinesWithCookieFlag(NetworkCredential credential, string fullUrl, ref bool? isCookiedData)
    {
        // Redirects are turned off so a 3xx reply and its cookies come back to this code instead
        // of being followed.
        var rq = CreateGetRequest(fullUrl, 15000, false);
        rq.AllowAutoRedirect = false;
        // A CookieContainer must be set for response.Cookies to be filled from the reply's
        // Set-Cookie headers.
        rq.CookieContainer = new CookieContainer();
        if (credential != null)
        {
          rq.PreAuthenticate = true;
          rq.Credentials = credential;
        }
          
        var response = (HttpWebResponse) rq.GetResponse();
        // The seven accepted statuses are 200 through 206. Any other status that gets here without
        // an exception, such as a 3xx redirect since GetResponse throws for 400 and above, returns
        // the cookies instead of the body.
        if (response.StatusCode != HttpStatusCode.OK &&
            response.StatusCode != HttpStatusCode.Created &&
            response.StatusCode != HttpStatusCode.Accepted &&
            response.StatusCode != HttpStatusCode.NonAuthoritativeInformation &&
            response.StatusCode != HttpStatusCode.NoContent &&
            response.StatusCode != HttpStatusCode.ResetContent &&
            response.StatusCode != HttpStatusCode.PartialContent)
        {
            // Each cookie becomes "name=value;", so a cookie sid with value 42 gives "sid=42;". A
            // reply with no cookies gives an empty array, still flagged true.
            string[] ar=new string[response.Cookies.Count];
            int i = 0;
            foreach (Cookie cook in response.Cookies)
            {
                ar[i] = cook.Name + "=" + cook.Value + ";";
                i++;
            }
            isCookiedData = true;
            response.Close();
            rq.Abort();
            return ar;
        }

        // Success path: the body is read as in GetLines and the flag set to false only after
        // reading; an exception leaves isCookiedData as the caller set it.
        var stream = response.GetResponseStream();

        StreamReader reader;
        if (string.IsNullOrEmpty(response.CharacterSet))
        {
            reader = new StreamReader(stream, true);
        }
        else
        {
            Encoding enc;
            try
            {
                enc = Encoding.GetEncoding(response.CharacterSet);
            }
            catch (Exception)
            {
                enc = Encoding.GetEncoding(response.CharacterSet.Trim('"'));
            }

            if (enc.CodePage == 28591)
                enc = CodePages.GetEncoding(1251);

            reader = new StreamReader(stream, enc);
        }

        var readData = new List<string>();
        var line = reader.ReadLine();
        while (line != null)
        {
            readData.Add(line);
            line = reader.ReadLine();
            if (readData.Count == 3000) break;
        }
        stream.Close();
        isCookiedData = false;
        response.Close();
        rq.Abort();
        return readData.ToArray();
    }

    /// <summary>
    /// Метод посылки GET-запроса на выполнение команды устройству с указанной кукой в заголовке запроса
    /// </summary>
    /// <param name="credential">Логин + пароль</param>
    /// <param name="fullUrl">Полный адрес устройства (CGI-запрос на выполнение команды) или любой Web-адрес</param>
    /// <param name="cookie">Куки, которая должна быть в заголовке запроса</param>
    public static string[] GetLinesWithCookie(NetworkCredential credential, string fullUrl,
        string cookie)
    {
        // The cookie string goes into the Cookie header unchanged; nothing here catches
        // exceptions, so GetTextWithCookie and GetKeyValuesWithCookie do the error mapping.
        var rq = CreateGetRequest(fullUrl, 15000, false);
        rq.Headers.Add(HttpRequestHeader.Cookie, cookie);
        if (credential != null)
        {
            rq.PreAuthenticate = true;
            rq.Credentials = credential;
        }
        var response = (HttpWebResponse)rq.GetResponse();
        var stream = response.GetResponseStream();

        StreamReader reader;
        if (string.IsNullOrEmpty(response.CharacterSet))
        {
            reader = new StreamReader(stream, true);
        }
        else
        {
            Encoding enc;
            try
            {
                enc = Encoding.GetEncoding(response.CharacterSet);
            }
            catch (Exception)
            {
                enc = Encoding.GetEncoding(response.CharacterSet.Trim('"'));
            }

            // This reader swaps 28591 for 1251 through Encoding.GetEncoding rather than
            // CodePages.GetEncoding.
            if (enc.CodePage == 28591)
                enc = Encoding.GetEncoding(1251);

            reader = new StreamReader(stream, enc);
        }

        // Capped at 3000 lines.
        var readData = new List<string>();
        var line = reader.ReadLine();
        while (line != null)
        {
            readData.Add(line);
            line = reader.ReadLine();
            if (readData.Count == 3000) break;
        }
        stream.Close();
        response.Close();
        rq.Abort();
        return readData.ToArray();
    }

    /// <summary>
    /// Метод, преобразующий ответ устройства от CGI-запроса в Dictionary, 
    /// где первый параметр - параметр запроса, второй - ответ устройства
    /// </summary>
    public static Dictionary<string, string> GetKeyValues(NetworkCredential credential, string cGIRequest)
    {
        Dictionary<string, string> result = new Dictionary<string,string>();
        try
        {
            // A failed request that GetLines reports as null gives an empty dictionary, not null.
            string[] resp = GetLines(credential, cGIRequest, null,false, 15000);
            if (resp == null)
                return result;

            for (int i = 0; i < resp.Length; i++)
            {
                // Each line holding '=' is split at its last '=' and both sides trimmed: "a = 1"
                // gives key a with value 1, while "url=x=y" gives key "url=x" with value "y".
                // Lines without '=' are skipped, and "=5" gives an empty key.
                int ind = resp[i].LastIndexOf('=');
                if (ind != (-1))
                {
                    try
                    {
                        // The second Substring takes everything after the '=', so "key=" gives an
                        // empty value; a repeated key keeps its first value because Add's
                        // ArgumentException is ignored.
                        result.Add(resp[i].Substring(0, ind).Trim(), resp[i].Substring(ind + 1, resp[i].Length - ind - 1).Trim());
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
            return result;
        }
        catch (UnauthorizedException)
        {
            // Rethrown as is; without this handler the catch-all below would log it and return
            // null.
            throw;
        }
        catch (WebException wex)
        {
            // The 401 test looks for "401" anywhere in the exception's text, message and stack
            // trace included.
            if (wex.ToString().Contains("401"))
            {
                throw new UnauthorizedException();
            }
            LogFacade.LogExceptionMessage(wex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
        catch (Exception ex)
        {
            // Any other exception, for example a charset name that GetLines cannot resolve, is
            // logged and gives null.
            LogFacade.LogExceptionMessage(ex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
    }

    /// <summary>
    /// Fills the caller's dictionary instead of a new one and returns that same instance; a null
    /// dictionary sends no request and is returned as null.
    /// </summary>
    public static Dictionary<string, string> GetKeyValuesInto(NetworkCredential credential, string cGIRequest,
        Dictionary<string, string> aggregationDictionary)
    {
        try
        {
            if (aggregationDictionary!=null)
            {
                // Cleared before the request, so after a failed request the caller's dictionary is
                // left empty even when null is returned.
                aggregationDictionary.Clear();
                string[] resp = GetLines(credential, cGIRequest, null, false, 15000);
                if (resp == null)
                    return aggregationDictionary;

                for (int i = 0; i < resp.Length; i++)
                {
                    // The same split at the last '=' with trimmed sides; duplicate keys keep their
                    // first value.
                    int ind = resp[i].LastIndexOf('=');
                    if (ind != (-1))
                    {
                        try
                        {
                            aggregationDictionary.Add(resp[i].Substring(0, ind).Trim(),
                                resp[i].Substring(ind + 1, resp[i].Length - ind - 1).Trim());
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                }
            }
            return aggregationDictionary;
        }
        catch (UnauthorizedException)
        {
            throw;
        }
        catch (WebException wex)
        {
            if (wex.ToString().Contains("401"))
            {
                throw new UnauthorizedException();
            }
            LogFacade.LogExceptionMessage(wex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
    }

    /// <summary>
    /// Метод получения Cookies из заголовка HTTP-Response с возможностью агрегации в переданный Dictionary 
    /// </summary>
    /// <param name="credential">Логин + пароль</param>
    /// <param name="fullUrl">Полный адрес устройства (CGI-запрос на выполнение команды) или любой Web-адрес</param>
    /// <param name="isCookiedData">Флаг - в заголовке HTTP-Response есть Cookies</param>
    public static Dictionary<string, string> GetKeyValuesWithCookieFlag(NetworkCredential credential, string fullUrl, ref bool? isCookiedData)
    {
        // On the cookie path each "name=value;" entry is split at its last '=', so "sid=42;"
        // becomes key sid with value "42;", the trailing semicolon kept; on the body path the
        // lines are split as in GetKeyValues. isCookiedData tells the caller which of the two it
        // got.
        var result=new Dictionary<string,string>();
        try
        {
            // isCookiedData passes through by ref, so GetLinesWithCookieFlag sets it and it stays
            // unchanged when that call throws.
            string[] resp = GetLinesWithCookieFlag(credential, fullUrl, ref isCookiedData);
            if (resp == null)
            {
                return result;
            }
            for (int i = 0; i < resp.Length; i++)
            {
                int ind = resp[i].LastIndexOf('=');
                if (ind != (-1))
                {
                    try
                    {
                        result.Add(resp[i].Substring(0, ind).Trim(), resp[i].Substring(ind + 1, resp[i].Length - ind - 1).Trim());
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
            return result;
        }
        catch (UnauthorizedException)
        {
            throw;
        }
        catch (WebException wex)
        {
            // Unlike in GetKeyValues, a 401 here comes straight from GetResponse, since
            // GetLinesWithCookieFlag catches nothing.
            if (wex.ToString().Contains("401"))
            {
                throw new UnauthorizedException();
            }
            LogFacade.LogExceptionMessage(wex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
    }

    public static Dictionary<string, string> GetKeyValuesWithCookie(NetworkCredential credential, string fullUrl,
        string cookie)
    {
        // The same parsing as GetKeyValues, over a GET that carries the given cookie.
        var result = new Dictionary<string, string>();
        try
        {
            string[] resp = GetLinesWithCookie(credential, fullUrl, cookie);
            if (resp == null)
            {
                return result;
            }
            for (int i = 0; i < resp.Length; i++)
            {
                int ind = resp[i].LastIndexOf('=');
                if (ind != (-1))
                {
                    try
                    {
                        result.Add(resp[i].Substring(0, ind).Trim(), resp[i].Substring(ind + 1, resp[i].Length - ind - 1).Trim());
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
            return result;
        }
        catch (UnauthorizedException)
        {
            throw;
        }
        catch (WebException wex)
        {
            // GetLinesWithCookie catches nothing, so an HTTP 401 arrives here as a WebException
            // and becomes UnauthorizedException; other statuses are logged and give null.
            if (wex.ToString().Contains("401"))
            {
                throw new UnauthorizedException();
            }
            LogFacade.LogExceptionMessage(wex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
    }

    /// <summary>
    /// Метод посылки GET-запроса к устройству, в результате которого возвращается строка ответа устройства
    /// </summary>
    /// <param name="credential">Логин + пароль</param>
    /// <param name="fullUrl">Полный адрес устройства (CGI-запрос на выполнение команды) или любой Web-адрес</param>
    /// <param name="separatedByStringBreak">Символ перевода строки при формировании строки для выдачи клиенту</param>
    public static string GetText(CredentialCache credential, string fullUrl,
        bool separatedByStringBreak = false)
    {
        // Joins the lines of the private CredentialCache overload of GetLines; the separator
        // follows every line, the last included, so lines a and b give "a\r\nb\r\n" with
        // separatedByStringBreak and "ab" without it.
        string ret = null;
        string separator = separatedByStringBreak ? "\r\n" : string.Empty;
        try
        {
            var resp = GetLines(credential, fullUrl);
            // The private overload never returns null; a failed request arrives as an exception in
            // the handlers below.
            if (resp == null)
            {
                return null;
            }
            ret = string.Empty;
            foreach (string s in resp)
            {
                // Repeated concatenation, kept bounded by the 3000-line cap of the reader.
                ret += s + separator;
            }
            return ret;
        }
        catch (UnauthorizedException)
        {
            throw;
        }
        catch (WebException wex)
        {
            if (wex.ToString().Contains("401"))
            {
                throw new UnauthorizedException();
            }
            LogFacade.LogExceptionMessage(wex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
    }

    public static string GetTextWithOptions(NetworkCredential credential, string fullUrl,
        bool separatedByStringBreak = false, bool logError=true, Encoding responseEncoding=null, string endLine="\r\n", 
        bool uuAuth=false, int readWriteTimeout=15000)
    {
        // Calls the public GetLines with the caller's encoding, Basic-header mode and timeout;
        // endLine is used only when separatedByStringBreak is true. logError false skips this
        // method's own logging, but GetLines still logs the WebExceptions it turns into null, and
        // a 401 always becomes UnauthorizedException.
        string ret = null;
        string separator = separatedByStringBreak ? endLine : string.Empty;
        try
        {
            var resp = GetLines(credential, fullUrl, responseEncoding, uuAuth, readWriteTimeout);
            // A null from GetLines means the request failed, so null is returned rather than an
            // empty string.
            if (resp == null)
            {
                return null;
            }
            ret = string.Empty;
            foreach (string s in resp)
            {
                ret += s + separator;
            }
            return ret;
        }
        catch (UnauthorizedException)
        {
            throw;
        }
        catch (WebException wex)
        {
            if (wex.ToString().Contains("401"))
            {
                throw new UnauthorizedException();
            }
            if (logError)
            {
                LogFacade.LogExceptionMessage(wex, "Ошибка при посылке отправке CGI-запроса");
            }
            return null;
        }
        catch (Exception ex)
        {
            if (logError)
            {
                LogFacade.LogExceptionMessage(ex, "Ошибка при посылке отправке CGI-запроса");
            }
            return null;
        }
    }

    // The 006 drivers' CameraHttpClient3.SendRequest (about 380 calls; the name is joined to this class in
    // 006_MideDor/src/Gardalor/CameraHttpClient3.cs): a GET's text, or a form POST's text.
    public static string SendRequest(NetworkCredential credential, string fullUrl) => GetTextWithOptions(credential, fullUrl);
    /// <summary>
    /// The POST overload joins the reply lines with nothing between them, since PostFormText is
    /// called without separatedByStringBreak.
    /// </summary>
    public static string SendRequest(NetworkCredential credential, string fullUrl, string postData, Encoding encoding) => PostFormText(credential, fullUrl, postData, encoding);
    // 006's Caldabex streams' name (RtspStreamProvider7's listen port query) for GetKeyValues.
    public static Dictionary<string, string> GetParameters(NetworkCredential credential, string cgiRequest) => GetKeyValues(credential, cgiRequest);

    // The 006 PTZ drivers' CameraHttpClient3.StartRepeatingRequests (CgiPtzDriver's continuous moves and zooms), as its
    // other version WebTextFetcher.StartPolling of the out 003_Basic/src/Basic.2.cs: the urls are asked in turn for at
    // most 15 s, a failed request ends it, and with content given it ends once every url's first reply line has held
    // one of those texts. The interval (100 ms for moves, 1500 ms for zooms, as its callers say) is the pause after
    // each round. WorkerThread.Stop ends it sooner.
    public static WorkerThread StartRepeatingRequests(NetworkCredential credential, string[] urls, int interval, string[] content)
    {
        // The loop runs inside the delegate given to WorkerThread.StartWithState and reads
        // context.Token for cancellation before each request.
        return WorkerThread.StartWithState(null, context =>
        {
            DateTime start = DateTime.Now;
            // One flag per url, set when that url's reply matches and never cleared, so different
            // urls may match in different rounds; null content means no flags and no early end.
            bool[] matched = content != null ? new bool[urls.Length] : null;
            try
            {
                int i = 0;
                // Both conditions are checked only before each request, so a request begun just
                // under 15 s can still run for its own 15 s timeout.
                while (!context.Token.IsCancellationRequested && (DateTime.Now - start).TotalSeconds <= 15d)
                {
                    // An empty url list never requests anything and only sleeps interval on each
                    // pass until 15 s pass or the worker is cancelled.
                    if (urls.Length > 0)
                    {
                        // With a NetworkCredential this picks the public GetLines: a 401 becomes
                        // UnauthorizedException, caught silently at the end, and any other
                        // WebException becomes null, which ends the loop.
                        string[] lines = GetLines(credential, urls[i]);
                        if (lines == null)
                            return;

                        if (matched != null)
                        {
                            // Only the first reply line is searched; an empty reply is searched as
                            // "", which only an empty content text matches, and an empty content
                            // text matches any reply since IndexOf of an empty string is 0.
                            string body = lines.Length == 0 ? "" : lines[0];
                            foreach (string text in content)
                                if (body.IndexOf(text) != -1)
                                    matched[i] = true;

                            // With content given but empty, no flag is ever set and the loop runs
                            // to its time limit.
                            if (Array.TrueForAll(matched, m => m))
                                return;
                        }
                    }

                    // The pause comes only after the last url of a round: with three urls and
                    // interval 100, urls 0, 1 and 2 are asked back to back, then 100 ms pass
                    // before url 0 again.
                    if (++i >= urls.Length)
                    {
                        i = 0;
                        Thread.Sleep(interval);
                    }
                }
            }
            catch (UnauthorizedException) { }
            catch (ThreadInterruptedException) { }
            catch (ThreadAbortException) { }
        });
    }

    /// <summary>
    /// Posts postData, encoded with encoding, as a form through PostFormLines and joins the reply
    /// lines, the separator, when on, following every line. PostBytesLines catches nothing, so an
    /// HTTP 401 reaches the WebException handler here.
    /// </summary>
    public static string PostFormText(NetworkCredential credential, string fullUrl, string postData,
        Encoding encoding, bool separatedByStringBreak = false)
    {
        string ret = null;
        string separator = separatedByStringBreak ? "\r\n" : string.Empty;
        try
        {
            var resp = PostFormLines(credential, fullUrl, postData, encoding);
            if (resp == null)
            {
                return null;
            }
            ret=string.Empty;
            foreach (string s in resp)
            {
                ret +=s + separator;
            }
            return ret;
        }
        catch (UnauthorizedException)
        {
            throw;
        }
        catch (WebException wex)
        {
            if (wex.ToString().Contains("401"))
            {
                throw new UnauthorizedException();
            }
            LogFacade.LogExceptionMessage(wex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
    }

    /// <summary>
    /// Метод посылки POST-запроса к устройству, в результате которого возвращается строка ответа устройства
    /// </summary>
    /// <param name="credential">Логин + пароль</param>
    /// <param name="fullUrl">Полный адрес устройства (CGI-запрос на выполнение команды) или любой Web-адрес</param>
    /// <param name="postData">Данные для POST-запроса</param>
    /// <param name="contentType">Данные из заголовка Content-Type</param>
    /// <param name="encoding">Кодировка для чтения ответа устройства</param>
    public static string PostBytesText(NetworkCredential credential, string fullUrl, byte[] postData, 
        Encoding encoding, bool separatedByStringBreak = false,
        string contentType = "application/x-www-form-urlencoded", bool isAutoRedirect = true, string cookie = null)
    {
        try
        {
            // Every request option goes straight to PostBytesLines; its lines are then joined with
            // CRLF after each one when separatedByStringBreak is set, or with nothing.
            var strResult = PostBytesLines(credential, fullUrl, postData, encoding, contentType, isAutoRedirect, cookie);
            if (strResult == null)
            {
                return null;
            }
            string result = string.Empty;
            string endOfLine = separatedByStringBreak ? "\r\n" : string.Empty;
            foreach (string s in strResult)
            {
                result += s + endOfLine;
            }
            return result;
        }
        catch (UnauthorizedException)
        {
            throw;
        }
        catch (WebException wex)
        {
            if (wex.ToString().Contains("401"))
            {
                throw new UnauthorizedException();
            }
            LogFacade.LogExceptionMessage(wex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
    }

    /// <summary>
    /// Метод посылки POST-запроса к устройству, в результате которого возвращается строка ответа устройства
    /// </summary>
    /// <param name="credential">Логин + пароль</param>
    /// <param name="fullUrl">Полный адрес устройства (CGI-запрос на выполнение команды) или любой Web-адрес</param>
    /// <param name="postData">Данные для POST-запроса</param>
    /// <param name="encoding">Кодировка для чтения запроса</param>
    /// <param name="cookie">Куки, которая должна быть в заголовке запроса</param>
    public static string PostFormCookieText(NetworkCredential credential, string fullUrl, string postData,
        Encoding encoding, string cookie, bool separatedByStringBreak = false)
    {
        string ret = null;
        string separator = separatedByStringBreak ? "\r\n" : string.Empty;
        try
        {
            // PostFormCookieLines is the keep-alive form POST that always sends the cookie header;
            // a 401 from its GetResponse is mapped here.
            var resp = PostFormCookieLines(credential, fullUrl, postData, encoding, cookie);
            if (resp == null)
            {
                return null;
            }
            ret = string.Empty;
            foreach (string s in resp)
            {
                ret += s + separator;
            }
            return ret;
        }
        catch (UnauthorizedException)
        {
            throw;
        }
        catch (WebException wex)
        {
            if (wex.ToString().Contains("401"))
            {
                throw new UnauthorizedException();
            }
            LogFacade.LogExceptionMessage(wex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
    }

    /// <summary>
    /// Метод посылки PUT-запроса к устройству, в результате которого возвращается строка ответа устройства
    /// </summary>
    /// <param name="credential">Логин + пароль</param>
    /// <param name="fullUrl">Полный адрес устройства (CGI-запрос на выполнение команды) или любой Web-адрес</param>
    /// <param name="postData">Данные для PUT-запроса</param>
    /// <param name="contentType">Данные из заголовка Content-Type</param>
    /// <param name="encoding">Кодировка для чтения запроса</param>
    public static string PutText(NetworkCredential credential, string fullUrl, string postData, 
        string contentType, Encoding encoding, bool separatedByStringBreak=false,
        bool isAutoRedirect = true)
    {
        string ret = null;
        string separator = separatedByStringBreak ? "\r\n" : string.Empty;
        try
        {
            // PutLines catches nothing, so a 401 from its GetResponse arrives here as a
            // WebException; other failures are logged and give null.
            var resp = PutLines(credential, fullUrl, postData, contentType, encoding);
            if (resp == null)
            {
                return null;
            }
            ret = string.Empty;
            foreach (string s in resp)
            {
                ret += s + separator;
            }
            return ret;
        }
        catch (UnauthorizedException)
        {
            throw;
        }
        catch (WebException wex)
        {
            if (wex.ToString().Contains("401"))
            {
                throw new UnauthorizedException();
            }
            LogFacade.LogExceptionMessage(wex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
    }

    public static string GetTextWithCookie(NetworkCredential credential, string fullUrl, string cookie,
        bool separatedByStringBreak = false)
    {
        string ret = null;
        string separator = separatedByStringBreak ? "\r\n" : string.Empty;
        try
        {
            // GetLinesWithCookie catches nothing, so the mapping of 401 and the logging of other
            // failures happen here.
            var resp = GetLinesWithCookie(credential, fullUrl, cookie);
            if (resp == null)
            {
                return null;
            }
            ret = string.Empty;
            foreach (string s in resp)
            {
                ret += s + separator;
            }
            return ret;
        }
        catch (UnauthorizedException)
        {
            throw;
        }
        catch (WebException wex)
        {
            if (wex.ToString().Contains("401"))
            {
                throw new UnauthorizedException();
            }
            LogFacade.LogExceptionMessage(wex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
    }

    /// <summary>
    /// Метод посылки HTTP PUT с передачей XML, XML в результате возвращается
    /// </summary>
    /// <param name="credential">Логин + пароль</param>
    /// <param name="fullUrl">Полный адрес устройства (CGI-запрос на выполнение команды) или любой Web-адрес</param>
    /// <param name="xmlDocument">Данные для PUT-запроса - XML</param>
    /// <returns>XML, возвращенный в ответ устройством</returns>
    public static XmlDocument PutXmlConfig(string fullUrl, XmlDocument xmlDocument, NetworkCredential credential)
    {
        try
        {
            LogFacade.LogDebugMessage("Отправка PUT-запроса: XML с параметрами камеры");
            // The document is sent as its OuterXml string, UTF-8 encoded, with content type
            // application/xml, and the reply lines are joined with nothing between them.
            var responseXML = PutText(credential, fullUrl, xmlDocument.OuterXml, 
                "application/xml", System.Text.Encoding.UTF8);
            // The full reply text is written to the debug log.
            LogFacade.LogDebugMessage("Результат PUT-запроса: " + responseXML);

            var resultXMLDoc=new XmlDocument();
            // A null XmlResolver stops LoadXml from fetching external resources such as a DTD
            // named in the device's reply.
            resultXMLDoc.XmlResolver = null;
            // A null reply from PutText, or text that is not XML, throws here and is caught by the
            // last handler, which logs only at debug level and returns null.
            resultXMLDoc.LoadXml(responseXML);
            return resultXMLDoc;
        }
        catch (UnauthorizedException)
        {
            throw;
        }
        catch (WebException wex)
        {
            if (wex.ToString().Contains("401"))
            {
                throw new UnauthorizedException();
            }
            LogFacade.LogExceptionMessage(wex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
        catch (Exception ex)
        {
            LogFacade.LogDebugMessage("Ошибка при отправке PUT-запроса: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Fetches and parses an XML document straight from fullUrl: XmlReader.Create resolves the URL
    /// through the XmlUrlResolver carrying the credential, so none of this class's HttpWebRequest
    /// defaults apply.
    /// </summary>
    public static XmlDocument LoadXmlDocument(string fullUrl, ICredentials credential)
    {
        try
        {
            XmlUrlResolver urlResolver = new XmlUrlResolver();
            urlResolver.Credentials = credential;
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = urlResolver;

            using (var reader = XmlReader.Create(fullUrl, settings))
            {
                LogFacade.LogDebugMessage("Получение XML с информацией о каналах PSIA устройства. GET-запрос: " + fullUrl);
                // MoveToContent skips the declaration, comments and whitespace before the root
                // element, and Load reads the document from there.
                reader.MoveToContent();
                var xmlDocument=new XmlDocument();
                xmlDocument.Load(reader);
                reader.Close();
                return xmlDocument;
            }
        }
        catch (UnauthorizedException)
        {
            throw;
        }
        catch (WebException wex)
        {
            if (wex.ToString().Contains("401"))
            {
                throw new UnauthorizedException();
            }
            LogFacade.LogExceptionMessage(wex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
        catch (Exception ex)
        {
            // Non-web failures, such as malformed XML, are logged at debug level only and give
            // null.
            LogFacade.LogDebugMessage("Ошибка при получение XML с информацией о каналах PSIA устройства: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Sends a form POST, with an optional cookie, and returns only the reply headers; the body is
    /// never read and the response is disposed on return. A header sent several times comes back as
    /// one entry with its values joined by commas.
    /// </summary>
    public static Dictionary<string, string> GetResponseHTTPHeaders(NetworkCredential credential, string fullUrl, string postData,
        Encoding encoding, string cookie="")
    {
        try
        {
            var postDataBytes = encoding.GetBytes(postData);
            var rq = (HttpWebRequest)WebRequest.Create(fullUrl);
            rq.Method = "POST";
            rq.KeepAlive = false;
            rq.Accept = "*/*";
            rq.ContentLength = postDataBytes.Length;
            rq.ContentType = "application/x-www-form-urlencoded";
            if (UrlQueryBuilder.DoNotUseProxy)
                rq.Proxy = null;
            rq.Timeout = 30000;
            rq.ReadWriteTimeout = 30000;
            rq.ServicePoint.Expect100Continue = false;
            // Unlike PostFormCookieLines, an empty cookie, the default, adds no header.
            if (!String.IsNullOrEmpty(cookie))
            {
                rq.Headers.Add(HttpRequestHeader.Cookie, cookie);
            }
            if (credential != null)
            {
                rq.PreAuthenticate = true;
                rq.Credentials = credential;
            }
            
            var outStream = rq.GetRequestStream();
            outStream.Write(postDataBytes, 0, postDataBytes.Length);
            outStream.Close();
            using (var response = (HttpWebResponse)rq.GetResponse())
            {
                var result = new Dictionary<string, string>();

                // Enumerating WebHeaderCollection yields each name once, so Add never meets a
                // duplicate key.
                foreach (var header in response.Headers)
                {
                    result.Add(header.ToString(), response.Headers[header.ToString()]);
                }

                return result;
            }
        }
        catch (UnauthorizedException)
        {
            throw;
        }
        catch (WebException wex)
        {
            if (wex.ToString().Contains("401"))
            {
                throw new UnauthorizedException();
            }
            LogFacade.LogExceptionMessage(wex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, "Ошибка при попытке получить заголовки HTTP-ответа");
            return null;
        }
    }

    public static Dictionary<string, string> GetResponseHTTPHeaders(NetworkCredential credential, string fullUrl,
        bool autoRedirect = true)
    {
        try
        {
            // Uses CreateGetRequest's defaults with a 15 s timeout.
            var rq = CreateGetRequest(fullUrl, 15000, false);
            // With autoRedirect false a 3xx reply's own headers, Location included, are returned
            // instead of those of the redirect target.
            rq.AllowAutoRedirect = autoRedirect;
            if (credential != null)
            {
                rq.PreAuthenticate = true;
                rq.Credentials = credential;
            }
            using (var response = (HttpWebResponse)rq.GetResponse())
            {
                var result = new Dictionary<string, string>();
                foreach (var header in response.Headers)
                {
                    result.Add(header.ToString(), response.Headers[header.ToString()]);
                }

                return result;
            }
        }
        catch (UnauthorizedException)
        {
            throw;
        }
        catch (WebException wex)
        {
            if (wex.ToString().Contains("401"))
            {
                throw new UnauthorizedException();
            }
            LogFacade.LogExceptionMessage(wex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, "Ошибка при попытке получить заголовки HTTP-ответа");
            return null;
        }
    }

    /// <summary>
    /// Sends a form POST and hands back the open reply stream; the caller owns it and must close
    /// it, which also releases the response and its connection.
    /// </summary>
    public static Stream PostFormStream(ICredentials credential, string fullUrl, string postData, Encoding encoding, bool isUserService = false)
    {
        try
        {
            var postDataBytes = encoding.GetBytes(postData);
            // Built through WebRequestFactory.CreatePostRequest with isUserService passed into
            // RequestSettings; Method is still set to POST below.
            var rq = (HttpWebRequest)WebRequestFactory.CreatePostRequest(new RequestSettings(fullUrl, isUserService));
            rq.Method = "POST";
            rq.KeepAlive = false;
            rq.Accept = "*/*";
            rq.ContentLength = postDataBytes.Length;
            rq.ContentType = "application/x-www-form-urlencoded";
            // This helper always bypasses the proxy, whatever UrlQueryBuilder.DoNotUseProxy
            // says.
            rq.Proxy = null;
            rq.Timeout = 30000;
            rq.ReadWriteTimeout = 30000;
            rq.ServicePoint.Expect100Continue = false;
            if (credential != null)
            {
                rq.PreAuthenticate = true;
                rq.Credentials = credential;
            }
            var outStream = rq.GetRequestStream();
            outStream.Write(postDataBytes, 0, postDataBytes.Length);
            outStream.Close();
            // The HttpWebResponse itself is not kept; only its stream is returned.
            return ((HttpWebResponse)rq.GetResponse()).GetResponseStream();
        }
        catch (WebException wex)
        {
            // No UnauthorizedException handler is needed here: the exception thrown inside this
            // catch block is not caught by the sibling handler below.
            if (wex.ToString().Contains("401"))
            {
                throw new UnauthorizedException();
            }
            LogFacade.LogExceptionMessage(wex, "Ошибка при посылке отправке CGI-запроса");
            return null;
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, "F26E72B7-EA51-4DFD-B3D2-62D507A4172B");
            return null;
        }
    }

    /// <summary>
    /// No try block: every failure, a 401 WebException included, reaches the caller as thrown. On
    /// success headers holds the reply headers under lower-cased names, and the open reply stream
    /// is returned for the caller to close.
    /// </summary>
    public static Stream PostFormStreamWithHeaders(ICredentials credential, string fullUrl, string postData, 
        Encoding encoding, out Dictionary<string, string> headers, bool useUu = false, string cookie = null, bool isUserService = false)
    {
        headers = new Dictionary<string, string>();
        var postDataBytes = encoding.GetBytes(postData);
        var rq = (HttpWebRequest)WebRequestFactory.CreatePostRequest(new RequestSettings(fullUrl, isUserService));
        rq.Method = "POST";
        rq.KeepAlive = false;
        rq.Accept = "*/*";
        rq.ContentLength = postDataBytes.Length;
        rq.UserAgent = UrlQueryBuilder.ProductName;
        rq.ContentType = "application/x-www-form-urlencoded";
        // Any non-null cookie is sent, even an empty one.
        if (cookie != null)
            rq.Headers.Add(HttpRequestHeader.Cookie, cookie);
        rq.Proxy = null;
        rq.Timeout = 30000;
        rq.ReadWriteTimeout = 30000;
        rq.ServicePoint.Expect100Continue = false;
        if (credential != null)
        {
            // useUu adds a ready Basic header on top of the Credentials set below; it needs a
            // NetworkCredential, and any other ICredentials returns null before any request,
            // leaving headers empty.
            if (useUu)
            {
                var networkCredential = credential as NetworkCredential;
                if (networkCredential == null) 
                    return null;
                if (!string.IsNullOrEmpty(networkCredential.UserName) || !string.IsNullOrEmpty(networkCredential.Password))
                {
                    var loginData = AuthenticationHelper.ComputeBasicAuthToken(networkCredential.UserName, networkCredential.Password);
                    rq.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", loginData));
                }
            }
            rq.PreAuthenticate = true;
            rq.Credentials = credential;
        }
        var outStream = rq.GetRequestStream();
        outStream.Write(postDataBytes, 0, postDataBytes.Length);
        outStream.Close();
        var response = (HttpWebResponse)rq.GetResponse();
        foreach (var header in response.Headers)
        {
            // Lower-cased keys let callers look headers up by lower-case name, so Content-Type is
            // found as content-type; each name is listed once, so Add does not collide.
            headers.Add(header.ToString().ToLower(), response.Headers[header.ToString()]);
        }
        return response.GetResponseStream();
    }

    /// <summary>
    /// GET counterpart of PostFormStreamWithHeaders: the same Basic-header option, the same
    /// lower-cased header map and open stream returned to the caller, and no exception handling.
    /// </summary>
    public static Stream GetStreamWithHeaders(ICredentials credential, string fullUrl, out Dictionary<string, string> headers, bool useUu,
         bool isUserUri)
    {
        headers = new Dictionary<string, string>();
        var rq = CreateGetRequest(fullUrl, 15000, isUserUri);
        rq.UserAgent = UrlQueryBuilder.ProductName;
        // MutualAuthRequested asks for mutual authentication where the scheme supports it, without
        // failing when the server does not provide it.
        rq.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
        if (credential != null)
        {
            if (useUu)
            {
                var networkCredential = credential as NetworkCredential;
                if (networkCredential == null)
                    return null;
                if (!string.IsNullOrEmpty(networkCredential.UserName) || !string.IsNullOrEmpty(networkCredential.Password))
                {
                    var loginData = AuthenticationHelper.ComputeBasicAuthToken(networkCredential.UserName, networkCredential.Password);
                    rq.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", loginData));
                }
            }
            rq.PreAuthenticate = true;
            rq.Credentials = credential;
        }
        var response = (HttpWebResponse)rq.GetResponse();
        foreach (var header in response.Headers)
        {
            // Keys are lower-cased as in PostFormStreamWithHeaders, so both helpers' header maps
            // are read the same way.
            headers.Add(header.ToString().ToLower(), response.Headers[header.ToString()]);
        }
        return response.GetResponseStream();
    }

    /// <summary>
    /// Starts the request loop of a continuous PTZ move (006 PtzController9): the request's current commands now and
    /// then every 1.5 s (the interval 006's CgiPtzController3 gives its move loop) until the returned worker is disposed.
    /// </summary>
    public static IDisposable GetRequestByHTTPWebRequestAsync(PresetRequest request)
    {
        return request.StartLoop(1500);
    }
}
