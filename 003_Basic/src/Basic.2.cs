/*
 * Sends HTTP GET, POST and PUT requests through HttpWebRequest and returns the response body as an
 * array of text lines, capped in length. FetchKeyValues turns lines of the form key=value into a
 * dictionary, FetchFirstLine keeps only the first line, and CanConnect reports whether a request
 * completes. StartPolling runs a background loop on a WorkerThread that requests a set of URLs in
 * turn for up to 15 seconds. Most request variants build their own request, apply optional
 * credentials, read the response through a StreamReader whose encoding comes from the response
 * charset, and then close the response. ResolutionHelpers converts between text such as 1920x1080
 * and width/height pairs.
 */
using System;

using System.Collections.Generic;

using System.Collections.Concurrent;


using System.Linq;

using System.IO;

using System.Net;

using System.Text;

using System.Text.RegularExpressions;


using System.Web;

using System.Threading;



using Gardalor.IpDevices.Util;

/// <summary>
/// Класс для работы с дополнительными возможностями работы с сетью
/// </summary>
[Obsolete("Вместо этого класса нужно использовать CgiCommand из Common")]
public class WebTextFetcher
{

    #region _FetchKeyValues

    // Скачивает строки вида ключ=значение с сервера и сохраняет в Dictionary
    public static Dictionary<String, String> FetchKeyValues(NetworkCredential credential, String url)
    {
        // Lines without '=' are ignored. Any exception from FetchLines, such as a WebException for
        // an error status, reaches the caller rather than producing an empty dictionary.
        Dictionary<String, String> dict = new Dictionary<String, String>();
        string[] body = FetchLines(credential, url);

        if (body == null)
            return dict;

        for (int i = 0; i < body.Length; i++)
        {
            // Splitting on the last '=' turns "a=b=c" into key "a=b" and value "c". Both parts are
            // trimmed, so " gain = 5 " gives key "gain" and value "5". When a key repeats, Add
            // throws and the exception is swallowed, so the first value is kept.
            int pos = body[i].LastIndexOf('=');
            if (pos != -1)
            {
                try { dict.Add(body[i].Substring(0, pos).Trim(), body[i].Substring(pos + 1, body[i].Length - pos - 1).Trim()); }
                catch (ArgumentException) { } // пропускаем одинаковые имена - ошибка Add (повторное добавление с тем же именем)
            }
        }
        return dict;
    }

    // Скачивает строки вида ключ=значение с сервера и сохраняет в переданный Dictionary
    public static Dictionary<String, String> FetchKeyValues(NetworkCredential credential, String url, Dictionary<String, String> dict)
    {
        // A null dict skips the request and returns null. Otherwise the same instance is cleared,
        // refilled and returned, so its earlier contents are lost even if the request then throws.
        if (dict != null)
        {
            dict.Clear();
            string[] body = FetchLines(credential, url);

            if (body == null)
                return dict;

            for (int i = 0; i < body.Length; i++)
            {
                // Uses the same parsing as the first overload: split on the last '=', trim both
                // parts, and keep the first of any duplicate keys.
                int pos = body[i].LastIndexOf('=');
                if (pos != -1)
                {
                    try { dict.Add(body[i].Substring(0, pos).Trim(), body[i].Substring(pos + 1, body[i].Length - pos - 1).Trim()); }
                    catch (ArgumentException) { } // пропускаем одинаковые имена - ошибка Add (повторное добавление с тем же именем)
                }
            }
        }
        return dict;
    }

    // Скачивает строки вида ключ=значение с сервера с проверкой на выход
    public static Dictionary<String, String> FetchKeyValues(NetworkCredential credential, String url, ref bool? loggedout)
    {
        Dictionary<String, String> dict = new Dictionary<String, String>();
        // FetchLines sets loggedout. When it becomes true, the lines are cookie strings of the
        // form "name=value;", so "sid=abc;" is stored as key "sid" and value "abc;" with the
        // semicolon kept.
        string[] body = FetchLines(credential, url, ref loggedout);

        if (body == null)
            return dict;

        for (int i = 0; i < body.Length; i++)
        {
            int pos = body[i].LastIndexOf('=');
            if (pos != -1)
            {
                try { dict.Add(body[i].Substring(0, pos).Trim(), body[i].Substring(pos + 1, body[i].Length - pos - 1).Trim()); }
                catch (ArgumentException) { } // пропускаем одинаковые имена - ошибка Add (повторное добавление с тем же именем)
            }
        }
        return dict;
    }

    // Скачивает строки вида ключ=значение с сервера, передавая cookie
    public static Dictionary<String, String> FetchKeyValues(NetworkCredential credential, String url, String cookie)
    {
        Dictionary<String, String> dict = new Dictionary<String, String>();
        // The cookie string is sent unchanged as the Cookie header, and the lines are parsed the
        // same way as in the other overloads.
        string[] body = FetchLines(credential, url, cookie);

        if (body == null)
            return dict;

        for (int i = 0; i < body.Length; i++)
        {
            int pos = body[i].LastIndexOf('=');
            if (pos != -1)
            {
                try { dict.Add(body[i].Substring(0, pos).Trim(), body[i].Substring(pos + 1, body[i].Length - pos - 1).Trim()); }
                catch (ArgumentException) { } // пропускаем одинаковые имена - ошибка Add (повторное добавление с тем же именем)
            }
        }
        return dict;
    }

    #endregion

    #region _FetchLines
    // Возвращает ответ от HTTP-сервера (обычные запросы)
    public static String[] FetchLines(NetworkCredential credential, String url)
    {
        // This is a GET with keep-alive off and 30-second request and read timeouts. The proxy is
        // cleared only when QueryStringHelper.DisableProxy is set. Expect100Continue is switched
        // off on the ServicePoint, which is shared by requests to the same host.
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
        req.Method = "GET";
        req.KeepAlive = false;
        req.Accept = "*/*";
        if (QueryStringHelper.DisableProxy) req.Proxy = null;
        req.Timeout = 30000;
        req.ReadWriteTimeout = 30000;
        req.ServicePoint.Expect100Continue = false;
        SetCredential(req, credential);
        // GetResponse throws a WebException for error statuses and timeouts before the try block
        // is entered, so in that case there is no response to close.
        HttpWebResponse s1 = (HttpWebResponse)req.GetResponse();
        try
        {
        Stream s2 = s1.GetResponseStream();
        StreamReader sr;

        // When the response names no charset, the reader starts with UTF-8 and switches only if a
        // byte-order mark is found. Otherwise the named charset is used, except that code page
        // 28591 is replaced with code page 1251 from CodePages.
        if (String.IsNullOrEmpty(s1.CharacterSet))
        {
            sr = new StreamReader(s2, true);
        }
        else
        {
            Encoding encoding = Encoding.GetEncoding(s1.CharacterSet);
            if (encoding.CodePage == 28591) encoding = CodePages.GetEncoding(1251);
            sr = new StreamReader(s2, encoding);
        }

        List<String> lines = new List<String>();
        String line;
        while ((line = sr.ReadLine()) != null)
        {
            lines.Add(line);
            // Reading stops at 3000 lines, so a longer body comes back holding only its first 3000
            // lines and the rest is never read.
            if (lines.Count == 3000) break;
        }

        // The finally block also closes the response when reading throws, for example on a read
        // timeout. Abort then ends the finished request.
        s2.Close();
        s1.Close();
        req.Abort();
        return lines.ToArray();
        }
        finally { s1.Close(); }
    }
    #endregion

    #region _FetchLinesWithCache
    // Возвращает ответ от HTTP-сервера (с CredentialCache)
    public static String[] FetchLines(CredentialCache credential, string url)
    {
        // This is the same GET as the NetworkCredential overload but takes a CredentialCache,
        // which can hold different credentials per URI prefix and authentication scheme. The
        // credentials are attached only when the cache is not null.
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
        req.Method = "GET";
        req.KeepAlive = false;
        req.Accept = "*/*";
        if (QueryStringHelper.DisableProxy) req.Proxy = null;
        req.Timeout = 30000;
        req.ReadWriteTimeout = 30000;
        req.ServicePoint.Expect100Continue = false;

        if (credential != null)
        {
            req.PreAuthenticate = true;
            req.Credentials = credential;
        }

        HttpWebResponse s1 = (HttpWebResponse)req.GetResponse();
        try
        {
        Stream s2 = s1.GetResponseStream();
        StreamReader sr;

        if (String.IsNullOrEmpty(s1.CharacterSet))
        {
            sr = new StreamReader(s2, true);
        }
        else
        {
            Encoding encoding = Encoding.GetEncoding(s1.CharacterSet);
            if (encoding.CodePage == 28591) encoding = CodePages.GetEncoding(1251);
            sr = new StreamReader(s2, encoding);
        }

        List<String> lines = new List<String>();
        String line;
        while ((line = sr.ReadLine()) != null)
        {
            lines.Add(line);
            if (lines.Count == 3000) break;
        }

        s2.Close();
        s1.Close();
        req.Abort();
        return lines.ToArray();
        }
        finally { s1.Close(); }
    }
    #endregion

    #region _Post
    //Возвращает ответ от HTTP-сервера на POST-запрос
    public static String[] FetchLines(NetworkCredential credential, String url, String postData, Encoding enc)
    {
        // postData is encoded with enc before anything else so that its byte count can set
        // ContentLength. The content type is fixed to form encoding, so postData should already be
        // in the form "a=1&b=2".
        byte[] post = enc.GetBytes(postData);
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
        req.Method = "POST";
        req.KeepAlive = false;
        req.Accept = "*/*";
        req.ContentLength = post.Length;
        req.ContentType = "application/x-www-form-urlencoded";
        if (QueryStringHelper.DisableProxy) req.Proxy = null;
        req.Timeout = 30000;
        req.ReadWriteTimeout = 30000;
        req.ServicePoint.Expect100Continue = false;
        SetCredential(req, credential);

        // The body has to be written and the request stream closed before GetResponse, which sends
        // the request and waits for the reply.
        Stream requestStream = req.GetRequestStream();
        requestStream.Write(post, 0, post.Length);
        requestStream.Close();

        HttpWebResponse s1 = (HttpWebResponse)req.GetResponse();
        try
        {
        Stream s2 = s1.GetResponseStream();
        StreamReader sr;

        if (String.IsNullOrEmpty(s1.CharacterSet))
        {
            sr = new StreamReader(s2, true);
        }
        else
        {
            Encoding encoding = Encoding.GetEncoding(s1.CharacterSet);
            if (encoding.CodePage == 28591) encoding = CodePages.GetEncoding(1251);
            sr = new StreamReader(s2, encoding);
        }

        List<string> lines = new List<string>();
        String line;
        while ((line = sr.ReadLine()) != null)
        {
            lines.Add(line);
            if (lines.Count == 3000) break;
        }

        s2.Close();
        s1.Close();
        req.Abort();
        return lines.ToArray();
        }
        finally { s1.Close(); }
    }

    //Возвращает ответ от HTTP-сервера на POST-запрос с cookie
    public static String[] FetchLines(NetworkCredential credential, String url, String postData, Encoding enc, string cookie)
    {
        // Compared with the plain POST, keep-alive stays on, both timeouts are 15 seconds,
        // DisableProxy is not checked, and the caller's cookie string is sent as the Cookie
        // header.
        byte[] post = enc.GetBytes(postData);
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
        req.Method = "POST";
        req.KeepAlive = true;
        req.Accept = "*/*";
        req.ContentLength = post.Length;
        req.ContentType = "application/x-www-form-urlencoded";
        req.Headers.Add(System.Net.HttpRequestHeader.Cookie, cookie);
        req.Timeout = 15000;
        req.ReadWriteTimeout = 15000;
        req.ServicePoint.Expect100Continue = false;

        if (credential != null)
        {
            req.PreAuthenticate = true;
            req.Credentials = credential;
        }

        Stream requestStream = req.GetRequestStream();
        requestStream.Write(post, 0, post.Length);
        requestStream.Close();

        HttpWebResponse s1 = (HttpWebResponse)req.GetResponse();
        try
        {
        Stream s2 = s1.GetResponseStream();
        StreamReader sr;

        if (string.IsNullOrEmpty(s1.CharacterSet))
        {
            sr = new StreamReader(s2, true);
        }
        else
        {
            Encoding encoding = Encoding.GetEncoding(s1.CharacterSet);
            if (encoding.CodePage == 28591) encoding = CodePages.GetEncoding(1251);
            sr = new StreamReader(s2, encoding);
        }

        List<string> lines = new List<string>();
        String line;
        while ((line = sr.ReadLine()) != null)
        {
            lines.Add(line);
            if (lines.Count == 3000) break;
        }

        s2.Close();
        s1.Close();
        req.Abort();
        return lines.ToArray();
        }
        finally { s1.Close(); }
    }

    #endregion

    #region _Put

    //Возвращает ответ от HTTP-сервера на PUT-запрос
    public static String[] FetchLines(NetworkCredential credential, String url, String putData, String conType, Encoding enc)
    {
        // This is a PUT with a content type chosen by the caller. putData is encoded with enc, and
        // its byte length sets ContentLength.
        byte[] put = enc.GetBytes(putData);
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
        req.Method = "PUT";
        req.KeepAlive = false;
        req.Accept = "*/*";
        req.ContentLength = put.Length;
        req.ContentType = conType;
        if (QueryStringHelper.DisableProxy) req.Proxy = null;
        req.Timeout = 30000;
        req.ReadWriteTimeout = 30000;
        req.ServicePoint.Expect100Continue = false;
        SetCredential(req, credential);

        Stream requestStream = req.GetRequestStream();
        requestStream.Write(put, 0, put.Length);
        requestStream.Close();

        HttpWebResponse s1 = (HttpWebResponse)req.GetResponse();
        try
        {
        Stream s2 = s1.GetResponseStream();
        StreamReader sr;

        if (String.IsNullOrEmpty(s1.CharacterSet))
        {
            sr = new StreamReader(s2, true);
        }
        else
        {
            Encoding encoding = Encoding.GetEncoding(s1.CharacterSet);
            if (encoding.CodePage == 28591) encoding = CodePages.GetEncoding(1251);
            sr = new StreamReader(s2, encoding);
        }

        List<string> lines = new List<string>();
        String line;
        while ((line = sr.ReadLine()) != null)
        {
            lines.Add(line);
            if (lines.Count == 3000) break;
        }

        s2.Close();
        s1.Close();
        req.Abort();

        return lines.ToArray();
        }
        finally { s1.Close(); }
    }
    #endregion

    #region _FetchLinesLoggedOut

    // Получить ответ от HTTP-сервера с проверкой на выход (показывает результат выхода)
    public static String[] FetchLines(NetworkCredential credential, String url, ref bool? loggedout)
    {
        // Works like the plain GET but reports in loggedout whether the reply had a non-success
        // status. loggedout is assigned only after a response arrives, so it keeps the caller's
        // value when GetResponse throws.
        string[] result;

        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
        req.Method = "GET";
        req.KeepAlive = false;
        req.Accept = "*/*";
        if (QueryStringHelper.DisableProxy) req.Proxy = null;
        req.Timeout = 30000;
        req.ReadWriteTimeout = 30000;
        // With redirects off, a 3xx reply comes back as the response instead of being followed.
        // The CookieContainer is needed for the response's Cookies collection to be filled.
        req.AllowAutoRedirect = false;
        req.ServicePoint.Expect100Continue = false;
        req.CookieContainer = new CookieContainer();
        SetCredential(req, credential);
        HttpWebResponse s1 = (HttpWebResponse)req.GetResponse();
        try
        {

        // Проверка на выход
        if (s1.StatusCode != HttpStatusCode.OK &&
            s1.StatusCode != HttpStatusCode.Created &&
            s1.StatusCode != HttpStatusCode.Accepted &&
            s1.StatusCode != HttpStatusCode.NonAuthoritativeInformation &&
            s1.StatusCode != HttpStatusCode.NoContent &&
            s1.StatusCode != HttpStatusCode.ResetContent &&
            s1.StatusCode != HttpStatusCode.PartialContent)
        {
            // Any status other than the listed 2xx codes counts as a logout. The body is not read,
            // and the result holds one "name=value;" string per response cookie, such as
            // "sid=abc;", or is empty when no cookies were set.
            String[] cookieCheck = new String[s1.Cookies.Count];

            int counter = 0;
            foreach (Cookie cookie in s1.Cookies)
            {
                cookieCheck[counter] = cookie.Name + "=" + cookie.Value + ";";
                counter++;
            }

            loggedout = true;
            result = cookieCheck;
        }
        else
        {
            // On success the body is decoded and capped at 3000 lines exactly as in the plain GET.
            Stream s2 = s1.GetResponseStream();
            StreamReader sr;

            if (string.IsNullOrEmpty(s1.CharacterSet))
            {
                sr = new StreamReader(s2, true);
            }
            else
            {
                Encoding encoding = Encoding.GetEncoding(s1.CharacterSet);
                if (encoding.CodePage == 28591) encoding = CodePages.GetEncoding(1251);
                sr = new StreamReader(s2, encoding);
            }

            List<String> lines = new List<String>();
            String line;
            while ((line = sr.ReadLine()) != null)
            {
                lines.Add(line);
                if (lines.Count == 3000) break;
            }

            s2.Close();
            loggedout = false;
            result = lines.ToArray();
        }

        s1.Close();
        req.Abort();
        return result;
        }
        finally { s1.Close(); }
    }
    #endregion

    #region _FetchLinesWithCookie
    // Возвращает ответ от HTTP-сервера на GET-запрос с cookie
    public static String[] FetchLines(NetworkCredential credential, String url, String cookie)
    {
        // This is the same as the plain GET except that the caller's cookie string is added as the
        // Cookie header before credentials are applied.
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
        req.Method = "GET";
        req.KeepAlive = false;
        req.Accept = "*/*";
        if (QueryStringHelper.DisableProxy) req.Proxy = null;
        req.Timeout = 30000;
        req.ReadWriteTimeout = 30000;
        req.ServicePoint.Expect100Continue = false;
        req.Headers.Add(System.Net.HttpRequestHeader.Cookie, cookie);
        SetCredential(req, credential);
        HttpWebResponse s1 = (HttpWebResponse)req.GetResponse();
        try
        {
        Stream s2 = s1.GetResponseStream();

        StreamReader sr;

        if (string.IsNullOrEmpty(s1.CharacterSet))
        {
            sr = new StreamReader(s2, true);
        }
        else
        {
            Encoding encoding = Encoding.GetEncoding(s1.CharacterSet);
            if (encoding.CodePage == 28591) encoding = CodePages.GetEncoding(1251);
            sr = new StreamReader(s2, encoding);
        }

        List<String> lines = new List<String>();
        String line;
        while ((line = sr.ReadLine()) != null)
        {
            lines.Add(line);
            if (lines.Count == 3000) break;
        }

        s2.Close();
        s1.Close();
        req.Abort();
        return lines.ToArray();
        }
        finally { s1.Close(); }
    }
    #endregion



    // Возвращает первую строку ответа
    public static string FetchFirstLine(CredentialCache credential, string url)
    {
        // An empty body and a blank first line both give "". Request errors still throw.
        string[] rslt = FetchLines(credential, url);
        if (rslt.Length == 0) return "";
        return rslt[0];
    }


    /// <summary>
    /// With a null credential the GET is sent without authentication.
    /// </summary>
    public static string FetchFirstLine(NetworkCredential credential, String url)
    {
        string[] rslt = FetchLines(credential, url);
        if (rslt.Length == 0) return "";
        return rslt[0];
    }

    // Первая строка ответа на POST-запрос

    public static string FetchFirstLine(NetworkCredential credential, string url, string postData, Encoding enc)
    {
        // Returns the first line of the form-encoded POST response, or "" when the body is empty.
        string[] rslt = FetchLines(credential, url, postData, enc);
        if (rslt.Length == 0) return "";
        return rslt[0];
    }

    // Первая строка ответа на POST-запрос с cookie
    public static string FetchFirstLine(NetworkCredential credential, string url, string postData, Encoding enc, string cookie)
    {
        // Returns the first line of the POST sent with keep-alive, 15-second timeouts and the
        // given Cookie header.
        string[] rslt = FetchLines(credential, url, postData, enc, cookie);
        if (rslt.Length == 0) return "";
        return rslt[0];
    }

    // Первая строка ответа на PUT-запрос

    public static string FetchFirstLine(NetworkCredential credential, string url, string postData, string conType, Encoding enc)
    {
        // Despite its name, postData is sent as the PUT body with content type conType.
        string[] rslt = FetchLines(credential, url, postData, conType, enc);
        if (rslt.Length == 0) return "";
        return rslt[0];
    }

    // Первая строка ответа на GET-запрос с cookie
    public static string FetchFirstLine(NetworkCredential credential, string url, string cookie)
    {
        // Returns the first line of the GET sent with the given Cookie header, or "" for an empty
        // body.
        string[] rslt = FetchLines(credential, url, cookie);
        if (rslt.Length == 0) return "";
        return rslt[0];
    }

    // Проверка аутентификации указанным логином и паролем
    public static bool CanConnect(NetworkCredential credential, String url)
    {
        // Returns true only when GetResponse completes without an exception. An authentication
        // failure, an error status or a timeout gives false, while WebRequest.Create runs outside
        // the try, so its exceptions reach the caller. Credentials are set without
        // PreAuthenticate, so they are sent only after the server asks for them.
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
        req.Method = "GET";
        req.KeepAlive = false;
        req.Accept = "*/*";
        if (QueryStringHelper.DisableProxy) req.Proxy = null;
        req.KeepAlive = false;
        req.Timeout = 30000;
        req.ReadWriteTimeout = 30000;
        req.ServicePoint.Expect100Continue = false;
        req.Credentials = credential;
        try
        {
            (req.GetResponse() as HttpWebResponse).Close();
            req.Abort();
            return true;
        }
        catch (Exception) { return false; }
    }

    /// <summary>
    /// Packs the arguments into a PollingState and starts APIValidateCheck on a WorkerThread. The
    /// returned WorkerThread is the caller's handle on the loop.
    /// </summary>
    public static WorkerThread StartPolling(NetworkCredential credential, String[] urlS, Int32 maxTimeout, string[] content)
    {
        PollingState state = new PollingState();
        state.OutputReference = null;
        state.Credential = credential;
        state.Hosts = urlS;
        state.MaxTimeout = maxTimeout;
        state.Content = content;
        return WorkerThread.StartWithState(state, APIValidateCheck);
    }
    /// <summary>
    /// Starts APIValidateCheckWithoutExit over the group. The loop rereads the group under its
    /// SyncRoot on every pass, so the group may be changed while polling runs.
    /// </summary>
    public static WorkerThread StartPolling(CredentialGroup group)
    {
        return WorkerThread.StartWithState(group, APIValidateCheckWithoutExit);
    }

    /// <summary>
    /// Requests each host in turn until cancellation, until 15 seconds have passed, or, when
    /// Content is given, until every host has returned a first line containing some Content string.
    /// For example, with hosts A and B and Content ["ok"], A answering "ok" marks A, and polling
    /// continues until B also answers with "ok". Without Content it only polls until the time limit
    /// or cancellation.
    /// </summary>
    private static void APIValidateCheck(ThreadContext args)
    {
        try
        {
            PollingState reference = (PollingState)args.State;
            int i = 0;
            int size = reference.Hosts.Length;
            DateTime start = System.DateTime.Now;

            bool[] custom = null;
            if (reference.Content != null)
            {
                custom = new bool[reference.Hosts.Length];
                // There is one flag per host, and a set flag is never cleared, so each host only
                // has to match once.
                for (int k = 0; k < custom.Length; k++) custom[k] = false;
            }

            try
            {
                while (!args.Token.IsCancellationRequested)
                {
                    if ((DateTime.Now - start).TotalSeconds > 15d)
                    {
                        break;
                    }

                    string body;
                    // A WebException from the request is treated as an empty first line.
                    try { body = WebTextFetcher.FetchFirstLine(reference.Credential, reference.Hosts[i]); }
                    catch (WebException) { body = ""; }
                    if (custom != null)
                    {
                        for (int j = 0; j < reference.Content.Length; j++)
                        {
                            if (body.IndexOf(reference.Content[j]) != -1)
                            {
                                custom[i] = true;
                            }
                        }

                        // Polling ends only once all flags are set.
                        bool isCustomed = true;
                        for (int j = 0; j < custom.Length; j++)
                        {
                            if (!custom[j])
                            {
                                isCustomed = false;
                                break;
                            }
                        }

                        if (isCustomed)
                        {
                            break;
                        }
                    }

                    // After the last host the index wraps back to the first.
                    if (++i >= size) i = 0;
                }
            }
            catch (WebException) { return; }
        }
        catch (ThreadInterruptedException) { return; }
        catch (ThreadAbortException) { return; }
    }

    /// <summary>
    /// Polls the group's hosts in turn for up to 15 seconds or until cancellation and throws away
    /// each first line. WebExceptions from single requests are ignored, so one failing host does
    /// not stop the loop.
    /// </summary>
    private static void APIValidateCheckWithoutExit(ThreadContext args)
    {
        try
        {
            CredentialGroup reference = (CredentialGroup)args.State;
            DateTime start = System.DateTime.Now;
            String body;
            NetworkCredential credential;

            int i = 0;
            int size;

            lock (reference.SyncRoot)
            {
                size = reference.Hosts.Length;
            }

            try
            {
                while (!args.Token.IsCancellationRequested)
                {
                    if ((DateTime.Now - start).TotalSeconds > 15d)
                    {
                        break;
                    }

                    // The credential and host list are reread under SyncRoot on every pass. If the
                    // list has shrunk below the index, the index resets to 0, and an empty list
                    // leaves body null so no request is made. Here body holds the host URL, not a
                    // response.
                    lock (reference.SyncRoot)
                    {
                        credential = reference.Credential;
                        size = reference.Hosts.Length;
                        if (size <= i) i = 0;
                        if (size > 0) body = reference.Hosts[i];
                        else body = null;
                    }


                    if (body != null)
                    {
                        try { WebTextFetcher.FetchFirstLine(credential, body); }
                        catch (WebException) { }
                    }

                    // When size is 0 the index stays at 0, so an empty group loops without making
                    // requests until the time limit or cancellation.
                    if (++i >= size) i = 0;
                }
            }
            catch (WebException)
            {
                return;
            }
        }
        catch (ThreadInterruptedException) { return; }
        catch (ThreadAbortException) { return; }
    }

    /// <summary>
    /// Unlike the other overloads, this one returns the request, response and response stream
    /// through the ref parameters and closes none of them, so the caller owns them and must close
    /// them. Keep-alive is left at its default, and reading is capped at 30000 lines instead of
    /// 3000.
    /// </summary>
    public static String[] FetchLines(NetworkCredential credential, String url, ref HttpWebRequest request, ref HttpWebResponse webResponse, ref Stream stream)
    {
        request = (HttpWebRequest)WebRequest.Create(url);
        request.Method = "GET";
        request.Accept = "*/*";
        if (QueryStringHelper.DisableProxy) request.Proxy = null;
        request.Timeout = 30000;
        request.ReadWriteTimeout = 30000;
        request.ServicePoint.Expect100Continue = false;
        SetCredential(request, credential);
        webResponse = (HttpWebResponse)request.GetResponse();
        stream = webResponse.GetResponseStream();
        StreamReader sr;

        if (String.IsNullOrEmpty(webResponse.CharacterSet))
        {
            sr = new StreamReader(stream, true);
        }
        else
        {
            Encoding encoding = Encoding.GetEncoding(webResponse.CharacterSet);
            if (encoding.CodePage == 28591) encoding = CodePages.GetEncoding(1251);
            sr = new StreamReader(stream, encoding);
        }

        List<String> lines = new List<String>();
        String line;
        while ((line = sr.ReadLine()) != null)
        {
            lines.Add(line);
            if (lines.Count == 30000) break;
        }
        return lines.ToArray();
    }

    // Helpers

    #region _Helpers

    // Устанавливает аутентификацию для HttpWebRequest, если необходимо
    private static void SetCredential(HttpWebRequest req, NetworkCredential credential)
    {
        // A null credential leaves the request anonymous. Otherwise PreAuthenticate allows the
        // credentials to be sent without waiting for a challenge on later requests to the same
        // URI.
        if (credential == null) return;
        req.PreAuthenticate = true;
        req.Credentials = credential;
    }
    #endregion
}

/// <summary>
/// Converts between resolution text and numeric width and height.
/// </summary>
public static class ResolutionHelpers
{
    // Разбирает строку вида "1920x1080" в пару ширина/высота
    public static Tuple<int, int> ParseResolution(string text, string separator = "x")
    {
        // separator is placed into the pattern unescaped, so it is read as regular-expression
        // syntax. Regex.Match finds the first match anywhere in text, so "1280x720p" gives (1280,
        // 720).
        string pattern = String.Format("(?<width>\\d+){0}(?<height>\\d+)", separator);
        Match match = Regex.Match(text, pattern);
        int width = StringMatcher.ParseInt(match.Groups["width"].Value, 0);
        int height = StringMatcher.ParseInt(match.Groups["height"].Value, 0);
        // A zero width or height returns null, so "0x480" gives null. When the pattern does not
        // match, the groups are empty and the result depends on how StringMatcher.ParseInt handles
        // empty input.
        if (width == 0 || height == 0)
            return null;
        return new Tuple<int, int>(width, height);
    }

    public static string ToResolutionString(this Resolution resolution)
    {
        // Formats the value as width, a lowercase x, then height, such as 1920x1080, which
        // ParseResolution with its default separator reads back.
        return String.Format("{0}x{1}", resolution.Width, resolution.Height);
    }
}
