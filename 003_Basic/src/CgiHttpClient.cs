/*
 * Sends GET, POST and PUT requests with HttpWebRequest and reshapes the replies into line arrays,
 * joined text, key=value dictionaries, header dictionaries, XML documents or open response
 * streams. The line readers (GetLines and its siblings) build and send the request. They then pick
 * a decoder from the response charset and keep at most 3000 lines. The public wrappers call them
 * and reshape those lines. Most wrappers share one error rule: a WebException whose text contains
 * "401" becomes UnauthorizedException, and other failures are logged and give null. GetLines
 * itself returns null for a non-401 web error, so the key/value wrappers then return an empty
 * dictionary and the text wrappers return null.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text;
using System.Net.Security;
using System.Xml;
using Gardalor.IpDevices.Exceptions;

/// <summary>
/// Holds no fields, and each call builds and discards its own request, so no call depends on an
/// earlier one.
/// </summary>
[Obsolete("Устарело от 19.02.2014")]
public static class CgiHttpClient
{
	#region Post

	#region PostDataReturnString

	/// <summary>
	/// Issues a GET through CreateRequest and returns the body as at most 3000 lines. Credentials
	/// go either into a ready-made Basic Authorization header (useBasicAuth) or into
	/// req.Credentials with PreAuthenticate. A WebException without "401" in its text is logged and
	/// gives null, while any other exception leaves the method.
	/// </summary>
	public static string[] GetLines(NetworkCredential credentials, string serverUrl, Encoding enc = null,
		bool useBasicAuth = false, int readWriteTimeout = 15000)
	{
		try
		{
			HttpWebRequest req = CreateRequest(serverUrl, readWriteTimeout, false);
			if (credentials != null)
			{
				if (useBasicAuth)
				{
					// In the Basic branch the header is added only when the user name or the
					// password is non-empty. A credential with both empty sends no Authorization
					// header, and req.Credentials stays unset as well.
					if (!string.IsNullOrEmpty(credentials.UserName) || !string.IsNullOrEmpty(credentials.Password))
					{
						string authInfo = AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName, credentials.Password);
						req.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", authInfo));
					}
				}
				else
				{
					// PreAuthenticate lets later requests to the same URI send the credentials up
					// front once a challenge has been answered.
					req.PreAuthenticate = true;
					req.Credentials = credentials;
				}
			}
			// GetResponse throws WebException for error statuses, and the outer catch maps that to
			// UnauthorizedException or null.
			var resp = (HttpWebResponse)req.GetResponse();
			try
			{

			Stream stream = resp.GetResponseStream();
			StreamReader sr;
			// The decoder is chosen in this order: the caller's enc first, then the response
			// charset. With neither, the reader looks for a byte order mark and otherwise falls
			// back to UTF-8.
			if (string.IsNullOrEmpty(resp.CharacterSet) && enc == null)
			{
				sr = new StreamReader(stream, true);
			}
			else
			{
				Encoding encRes;
				if (enc != null)
				{
					encRes = enc;
				}
				else
				{
					try
					{
						encRes = Encoding.GetEncoding(resp.CharacterSet);
					}
					catch (Exception)
					{
						// A quoted charset such as "\"utf-8\"" fails the first lookup. Stripping
						// double and then single quotes retries with utf-8. A name that is still
						// unknown throws out of GetLines.
						encRes = Encoding.GetEncoding(resp.CharacterSet.Trim('\"').Trim('\''));
					}
					// Only a charset taken from the response is remapped: code page 28591 becomes
					// 1251. An explicit enc is used as given.
					if (encRes.CodePage == 28591)
						encRes = Encoding.GetEncoding(1251);
				}
				sr = new StreamReader(stream, encRes);
			}
			var result = new List<string>();

			string line = sr.ReadLine();
			while (line != null)
			{
				result.Add(line);
				line = sr.ReadLine();

				// The count is checked after each add, so at most 3000 lines are kept. A 5000-line
				// body yields its first 3000, and the rest is never read.
				if (result.Count == 3000)
					break;
			}
			// Closing the stream and the response releases the connection. The finally block
			// repeats the response close so that it also happens when reading throws.
			stream.Close();
			resp.Close();
			req.Abort();

			return result.ToArray();
			}
			finally
			{
				resp.Close();
			}
		}
		catch (WebException webEx)
		{
			// The test searches the exception's whole ToString text for "401", not only its status
			// code.
			if (webEx.ToString().Contains("401"))
			{
				throw new UnauthorizedException();
			}
			else
			{
				Logger.WriteExceptionInfo(webEx, "Ошибка при посылке отправке CGI-запроса");
				return null;
			}
		}
	}

	/// <summary>
	/// Builds the GET request that the GET helpers start from: no keep-alive, any Accept type, and
	/// the proxy removed when UrlQueryBuilder.IsSupported. One value serves as both Timeout and
	/// ReadWriteTimeout, in milliseconds. Callers add credentials, cookies and redirect rules
	/// afterwards, before GetResponse.
	/// </summary>
	public static HttpWebRequest CreateRequest
		(string url, int readWriteTimeout = 15000,
         bool expect100 = false)
	{			
		var req = (HttpWebRequest) WebRequestFactory.CreateGetRequest(new RequestSettings(url, expect100));
		req.Method = "GET";
		req.KeepAlive = false;
		req.Accept = "*/*";

		//отключаем прокси для локалок
		if (UrlQueryBuilder.IsSupported)
			req.Proxy = null;

		req.Timeout = readWriteTimeout;
		req.ReadWriteTimeout = readWriteTimeout;
		// With Expect: 100-continue off, the headers and body go out without waiting for an
		// interim 100 reply.
		req.ServicePoint.Expect100Continue = false;

		return req;
	}

	/// <summary>
	/// Reads the whole body as one string, decoded with the response charset or with ASCII when
	/// none is given. The using block disposes the reader and thus the stream, but closing the
	/// response itself is left to the caller. Returns null when there is no response stream.
	/// </summary>
	public static string ReadResponseText(HttpWebResponse resp)
	{
		string result;

		Stream stream = resp.GetResponseStream();
		if (stream != null)
		{
			// Unlike the line readers, this does not retry a quoted or unknown charset name
			// (GetEncoding throws) and does not remap code pages.
			Encoding enc = !string.IsNullOrEmpty(resp.CharacterSet)
				? Encoding.GetEncoding(resp.CharacterSet)
				: Encoding.ASCII;

			using (StreamReader sr = new StreamReader(stream, enc))
				result = sr.ReadToEnd();
		}
		else
		{
			return null;
		}
		return result;
	}

    /// <summary>
    /// Reads lines the same way as GetLines, but the credentials come from a CredentialCache and
    /// the timeout is the default 15000 ms. Nothing is caught here, so a WebException reaches
    /// GetTextFromCache.
    /// </summary>
    private static string[] GetLinesFromCache(CredentialCache cachedCredentials, string serverUrl)
    {
        var req = CreateRequest(serverUrl);

        if (cachedCredentials != null)
        {
            req.PreAuthenticate = true;
            req.Credentials = cachedCredentials;
        }
        var resp = (HttpWebResponse)req.GetResponse();

        Stream stream = resp.GetResponseStream();
        StreamReader sr;
        if (string.IsNullOrEmpty(resp.CharacterSet))
        {
            sr = new StreamReader(stream, true);
        }
        else
        {
            Encoding enc;
            try
            {
                enc = Encoding.GetEncoding(resp.CharacterSet);
            }
            catch (Exception)
            {
                // Only double quotes are trimmed in this fallback; GetLines also trims single
                // quotes.
                enc = Encoding.GetEncoding(resp.CharacterSet.Trim('\"'));
            }
            if (enc.CodePage == 28591)
                enc = Encoding.GetEncoding(1251);
            sr = new StreamReader(stream, enc);
        }
        var result = new List<string>();

        string line = sr.ReadLine();
        while (line != null)
        {
            result.Add(line);
            line = sr.ReadLine();

            if (result.Count == 3000)
                break;
        }
        stream.Close();
        resp.Close();
        req.Abort();

        return result.ToArray();
    }

	#endregion

	#region PostAction

	#region PostByteArrayToUrl

	/// <summary>
	/// Encodes the form text with enc and posts it as application/x-www-form-urlencoded, following
	/// redirects and sending no cookie. The reply is decoded from its own charset, not with enc.
	/// </summary>
	private static string[] PostFormLines(NetworkCredential credentials, string serverUrl, string data, Encoding enc)
	{
		byte[] dataByte = enc.GetBytes(data);
		return PostBytesLines(credentials, serverUrl, dataByte, enc, "application/x-www-form-urlencoded", true, null);
	}

	/// <summary>
	/// Posts raw bytes and reads the reply as up to 3000 lines, with 30-second timeouts. Nothing is
	/// caught, so a WebException or any other failure reaches PostBytesText or PostFormText.
	/// </summary>
	private static string[] PostBytesLines(NetworkCredential credentials, string serverUrl, byte[] dataByte, Encoding enc, string contentType = "application/x-www-form-urlencoded",
        bool enableAutoRedirect = true, string cookie = null
		)
	{
        var req = (HttpWebRequest) WebRequest.Create(serverUrl);
        if (!string.IsNullOrEmpty(cookie))
            req.Headers.Add(HttpRequestHeader.Cookie, cookie);
	    req.AllowAutoRedirect = enableAutoRedirect;
		req.Method = "POST";
		req.KeepAlive = false;
		req.Accept = "*/*";
		// ContentLength and the other headers must be set before GetRequestStream, because the
		// request headers can no longer change once the body stream is open.
		req.ContentLength = dataByte.Length;
		req.ContentType = contentType;

		//отключаем прокси для локалок
        if (UrlQueryBuilder.IsSupported)
			req.Proxy = null;

		req.Timeout = 30000;
		req.ReadWriteTimeout = 30000;
		req.ServicePoint.Expect100Continue = false;

		if (credentials != null)
		{
			req.PreAuthenticate = true;
			req.Credentials = credentials;
		}

		// The body is written in full and its stream closed before GetResponse, so the whole
		// request has been sent by the time the reply is awaited.
		Stream requestStream = req.GetRequestStream();
		requestStream.Write(dataByte, 0, dataByte.Length);
		requestStream.Close();

		var resp = (HttpWebResponse)req.GetResponse();

		Stream stream = resp.GetResponseStream();
		StreamReader sr;

		if (string.IsNullOrEmpty(resp.CharacterSet))
		{
			sr = new StreamReader(stream, true);
		}
		else
		{
			Encoding encRes;
			try
			{
				encRes = Encoding.GetEncoding(resp.CharacterSet);
			}
			catch(Exception)
			{
				encRes = Encoding.GetEncoding(resp.CharacterSet.Trim('\"'));
			}
			// The same remapping of code page 28591 to 1251 as in GetLines.
			if (encRes.CodePage == 28591)
				encRes = Encoding.GetEncoding(1251);
			sr = new StreamReader(stream, encRes);
		}
		var result = new List<string>();

		string line = sr.ReadLine();
		while (line != null)
		{
			result.Add(line);
			line = sr.ReadLine();

			if (result.Count == 3000)
				break;
		}
		stream.Close();
		resp.Close();
		req.Abort();

		return result.ToArray();
	}

    /// <summary>
    /// Posts form text with a Cookie header and reads up to 3000 reply lines. Unlike the other POST
    /// helpers it keeps the connection alive, uses 15-second timeouts and leaves the proxy setting
    /// alone.
    /// </summary>
    private static string[] PostLinesWithCookie(NetworkCredential credentials, string serverUrl, string data, Encoding enc,
        string cookie)
	{
		byte[] dataByte = enc.GetBytes(data);
		var req = (HttpWebRequest) WebRequest.Create(serverUrl);

		req.Method = "POST";
		req.KeepAlive = true;
		req.Accept = "*/*";
		req.ContentLength = dataByte.Length;
		req.ContentType = "application/x-www-form-urlencoded";

        // The cookie string is sent exactly as given; for example "sid=abc" goes out as the header
        // Cookie: sid=abc.
        req.Headers.Add(HttpRequestHeader.Cookie, cookie);
		req.Timeout = 15000;
		req.ReadWriteTimeout = 15000;
		req.ServicePoint.Expect100Continue = false;

		if (credentials != null)
		{
			req.PreAuthenticate = true;
			req.Credentials = credentials;
		}

		Stream requestStream = req.GetRequestStream();
		requestStream.Write(dataByte, 0, dataByte.Length);
		requestStream.Close();

		var resp = (HttpWebResponse)req.GetResponse();

		Stream stream = resp.GetResponseStream();
		StreamReader sr;

		if (string.IsNullOrEmpty(resp.CharacterSet))
		{
			sr = new StreamReader(stream, true);
		}
		else
		{
			Encoding encRes;
			try
			{
				encRes = Encoding.GetEncoding(resp.CharacterSet);
			}
			catch (Exception)
			{
				encRes = Encoding.GetEncoding(resp.CharacterSet.Trim('\"'));
			}
			if (encRes.CodePage == 28591)
				encRes = Encoding.GetEncoding(1251);
			sr = new StreamReader(stream, encRes);
		}
		var result = new List<string>();

		string line = sr.ReadLine();
		while (line != null)
		{
			result.Add(line);
			line = sr.ReadLine();

			if (result.Count == 3000)
				break;
		}
		stream.Close();
		resp.Close();
		req.Abort();

		return result.ToArray();
	}

	/// <summary>
	/// Sends data as a PUT body, encoded with enc and typed with the caller's content type, and
	/// reads up to 3000 reply lines with 30-second timeouts. Errors propagate to PutText.
	/// </summary>
	public static string[] PutLines(NetworkCredential credentials, string Url, string data, string contentType, Encoding enc)
	{
		byte[] dataByte = enc.GetBytes(data);
		var req = (HttpWebRequest)WebRequest.Create(Url);

		req.Method = "PUT";
		req.KeepAlive = false;
		req.Accept = "*/*";
		req.ContentLength = dataByte.Length;
		req.ContentType = contentType;
		//отключаем прокси для локалок
		if (UrlQueryBuilder.IsSupported)
			req.Proxy = null;

		req.Timeout = 30000;
		req.ReadWriteTimeout = 30000;

		req.ServicePoint.Expect100Continue = false;

		if (credentials != null)
		{
			req.PreAuthenticate = true;
			req.Credentials = credentials;
		}
		Stream requestStream = req.GetRequestStream();
		requestStream.Write(dataByte, 0, dataByte.Length);
		requestStream.Close();

		var resp = (HttpWebResponse)req.GetResponse();

		Stream stream = resp.GetResponseStream();
		StreamReader sr;

		if (string.IsNullOrEmpty(resp.CharacterSet))
		{
			sr = new StreamReader(stream, true);
		}
		else
		{
			Encoding enc1;
			try
			{
				enc1 = Encoding.GetEncoding(resp.CharacterSet);
			}
			catch (Exception)
			{
				enc1 = Encoding.GetEncoding(resp.CharacterSet.Trim('\"'));
			}
			if (enc1.CodePage == 28591)
				enc1 = Encoding.GetEncoding(1251);
			sr = new StreamReader(stream, enc1);
		}
		var result = new List<string>();

		string line = sr.ReadLine();
		while (line != null)
		{
			result.Add(line);
			line = sr.ReadLine();

			if (result.Count == 3000)
				break;
		}
		stream.Close();
		resp.Close();
		req.Abort();

		return result.ToArray();
	}

	/// <summary>
	/// GETs serverUrl without following redirects and returns one of two results, reported through
	/// abortCode. A status from 200 to 206 returns the body lines and sets abortCode to false. Any
	/// other status returns the response cookies as "name=value;" strings and sets abortCode to
	/// true. If GetResponse throws, abortCode keeps its incoming value.
	/// </summary>
	public static string[] GetLinesOrCookies(NetworkCredential credentials, string serverUrl, ref bool? abortCode)
	{
		var req = CreateRequest(serverUrl);
		req.AllowAutoRedirect = false;
		// A CookieContainer must be attached for resp.Cookies to be filled from the Set-Cookie
		// headers.
		req.CookieContainer = new CookieContainer();
		if (credentials != null)
		{
			req.PreAuthenticate = true;
			req.Credentials = credentials;
		}

		var resp = (HttpWebResponse)req.GetResponse();

		// With redirects off, a 3xx reply is returned instead of followed and lands in this
		// branch. Statuses of 400 and above make GetResponse throw before this check is reached.
		if (resp.StatusCode != HttpStatusCode.OK &&
			resp.StatusCode != HttpStatusCode.Created &&
			resp.StatusCode != HttpStatusCode.Accepted &&
			resp.StatusCode != HttpStatusCode.NonAuthoritativeInformation &&
			resp.StatusCode != HttpStatusCode.NoContent &&
			resp.StatusCode != HttpStatusCode.ResetContent &&
			resp.StatusCode != HttpStatusCode.PartialContent)
		{
			//запрос не прошел, отдаем cookies ответа
			var resultC = new string[resp.Cookies.Count];
			int k = 0;
			foreach (Cookie co in resp.Cookies)
			{
				// Each cookie becomes, for example, "sid=abc;", trailing semicolon included.
				// resultC has exactly one slot per cookie, so k ends at resp.Cookies.Count.
				resultC[k++] = co.Name + "=" + co.Value + ";";
			}
			abortCode = true;
			resp.Close();
			req.Abort();
			return resultC;
		}

		//запрос прошел успешно, читаем ответ
		Stream stream = resp.GetResponseStream();
		StreamReader sr;
		if (string.IsNullOrEmpty(resp.CharacterSet))
		{
			sr = new StreamReader(stream, true);
		}
		else
		{
			Encoding enc;
			try
			{
				enc = Encoding.GetEncoding(resp.CharacterSet);
			}
			catch (Exception)
			{
				enc = Encoding.GetEncoding(resp.CharacterSet.Trim('\"'));
			}
			if (enc.CodePage == 28591)
				enc = Encoding.GetEncoding(1251);
			sr = new StreamReader(stream, enc);
		}
		var result = new List<string>();
		string line;

		line = sr.ReadLine();
		while (line != null)
		{
			result.Add(line);
			line = sr.ReadLine();

			if (result.Count == 3000)
				break;
		}
		stream.Close();
		abortCode = false;
		var resultL = result.ToArray();
		resp.Close();
		req.Abort();
		return resultL;
	}
    
    /// <summary>
    /// GETs serverUrl with the given Cookie header and returns up to 3000 body lines. Errors
    /// propagate to the key/value and text wrappers.
    /// </summary>
    public static string[] GetLinesWithCookie(NetworkCredential credentials, string serverUrl, string cookie)
	{
		var req = CreateRequest(serverUrl);

	    req.Headers.Add(HttpRequestHeader.Cookie, cookie);

		if (credentials != null)
		{
			req.PreAuthenticate = true;
			req.Credentials = credentials;
		}

		var resp = (HttpWebResponse)req.GetResponse();
		Stream stream = resp.GetResponseStream();
		StreamReader sr;
		if (string.IsNullOrEmpty(resp.CharacterSet))
		{
			sr = new StreamReader(stream, true);
		}
		else
		{
			Encoding enc;
			try
			{
				enc = Encoding.GetEncoding(resp.CharacterSet);
			}
			catch (Exception)
			{
				enc = Encoding.GetEncoding(resp.CharacterSet.Trim('\"'));
			}
			if (enc.CodePage == 28591)
				enc = Encoding.GetEncoding(1251);
			sr = new StreamReader(stream, enc);
		}
		var result = new List<string>();
		string line;

		line = sr.ReadLine();
		while (line != null)
		{
			result.Add(line);
			line = sr.ReadLine();

			if (result.Count == 3000)
				break;
		}
		stream.Close();
		var resultL = result.ToArray();
		resp.Close();
		req.Abort();
		return resultL;
	}

	#endregion

	#endregion

	#endregion

	/// <summary>
	/// Turns the lines from GetLines into a dictionary of key=value entries, with both sides
	/// trimmed. A null from GetLines (a non-401 web error, already logged) gives an empty
	/// dictionary. Other exceptions are logged and give null.
	/// </summary>
	public static Dictionary<string, string> GetKeyValues
		(NetworkCredential credentials, string serverUrl)
	{
		var resultMas = new Dictionary<string, string>();
		try
		{
			string[] lines = GetLines(
				credentials, serverUrl, null, false, 15000);
			if (lines == null) return resultMas;
			for (int i = 0; i < lines.Length; i++)
			{
				// The split is on the first '=', so in "a=b=c" the key is "a" and the value is
				// "b=c". Lines with no '=' are skipped.
				int posEqual = lines[i].IndexOf('=');
				if (posEqual != -1)
				{
					try
					{
						resultMas.Add(
							lines[i].Substring(0, posEqual).Trim(),
							lines[i].Substring(posEqual + 1, lines[i].Length - posEqual - 1).Trim()
							);
					}
					catch (ArgumentException)
					{
					}
				}
			}
			return resultMas;
		}
		catch (UnauthorizedException)
		{
			// Rethrown unchanged so that the general catch below does not log and swallow it.
			throw;
		}
		catch (WebException webEx)
		{
			if (webEx.ToString().Contains("401"))
			{
				throw new UnauthorizedException();
			}
			else
			{
                Logger.WriteExceptionInfo(webEx, "Ошибка при посылке отправке CGI-запроса");
				return null;
			}
		}
		catch (Exception e)
		{
            Logger.WriteExceptionInfo(e, "Ошибка при посылке отправке CGI-запроса");
			return null;
		}
	}

	/// <summary>
	/// Uses the same parsing as GetKeyValues but fills the caller's dictionary, clearing it first.
	/// A null dictionary is returned as is and no request is sent. When GetLines returns null, the
	/// dictionary comes back cleared and empty.
	/// </summary>
	public static Dictionary<string, string> FillKeyValues
		(NetworkCredential credentials, string serverUrl, 
        Dictionary<string, string> dictionary)
	{
		try
	    {
	        if (dictionary != null)
	        {
	            dictionary.Clear();
	            string[] lines = GetLines(
	                credentials, serverUrl, null, false, 15000);
	            if (lines == null) return dictionary;
	            for (int i = 0; i < lines.Length; i++)
	            {
	                int posEqual = lines[i].IndexOf('=');
	                if (posEqual != -1)
	                {
	                    try
	                    {
	                        dictionary.Add(
	                            lines[i].Substring(0, posEqual).Trim(),
	                            lines[i].Substring(posEqual + 1, lines[i].Length - posEqual - 1).Trim()
	                            );
	                    }
	                    catch (ArgumentException)
	                    {
	                    }
	                }
	            }
	        }
	        return dictionary;
	    }
	    catch (UnauthorizedException)
	    {
	        throw;
	    }
	    catch (WebException webEx)
		{
			if (webEx.ToString().Contains("401"))
			{
				throw new UnauthorizedException();
			}
			else
			{
                Logger.WriteExceptionInfo(webEx, "Ошибка при посылке отправке CGI-запроса");
				return null;
			}
		}
		catch (Exception ex)
		{
            Logger.WriteExceptionInfo(ex, "Ошибка при посылке отправке CGI-запроса");
			return null;
		}
	}

	/// <summary>
	/// Parses whatever GetLinesOrCookies returns. On the cookie path, "sid=abc;" becomes key "sid"
	/// with value "abc;", semicolon kept, and abortCode tells the caller which kind of result it
	/// got. A WebException leaves abortCode as it was on entry.
	/// </summary>
	public static Dictionary<string, string> GetKeyValuesOrCookies
        (NetworkCredential credentials, string serverUrl, 
        ref bool? abortCode)
	{
		var resultMas = new Dictionary<string, string>();
		try
		{
			string[] lines = GetLinesOrCookies(credentials, serverUrl, ref abortCode);
			if (lines == null) return resultMas;
			for (int i = 0; i < lines.Length; i++)
			{
				int posEqual = lines[i].IndexOf('=');
				if (posEqual != -1)
				{
					try
					{
						resultMas.Add(
							lines[i].Substring(0, posEqual).Trim(),
							lines[i].Substring(posEqual + 1, lines[i].Length - posEqual - 1).Trim()
							);
					}
					catch (ArgumentException)
					{
					}
				}
			}
			return resultMas;
		}
		catch(UnauthorizedException)
		{
			throw;
		}
		catch(WebException webEx)
		{
			if(webEx.ToString().Contains("401"))
			{
				throw new UnauthorizedException();
			}
			else
			{
                Logger.WriteExceptionInfo(webEx, "Ошибка при посылке отправке CGI-запроса");
				return null;
			}
		}
		catch(Exception e)
		{
            Logger.WriteExceptionInfo(e, "Ошибка при посылке отправке CGI-запроса");
			return null;
		}
	}

	/// <summary>
	/// Key/value parsing of a GET sent with a Cookie header. Web errors thrown by
	/// GetLinesWithCookie are mapped here: "401" becomes UnauthorizedException, and anything else
	/// is logged and gives null.
	/// </summary>
	public static Dictionary<string, string> GetKeyValuesWithCookie(NetworkCredential credentials, string serverUrl, string cookie)
	{
		var resultMas = new Dictionary<string, string>();
		try
		{
			string[] lines = GetLinesWithCookie(credentials, serverUrl, cookie);
			if (lines == null) return resultMas;
			for (int i = 0; i < lines.Length; i++)
			{
				int posEqual = lines[i].IndexOf('=');
				if (posEqual != -1)
				{
					try
					{
						resultMas.Add(
							lines[i].Substring(0, posEqual).Trim(),
							lines[i].Substring(posEqual + 1, lines[i].Length - posEqual - 1).Trim()
							);
					}
					catch (ArgumentException)
					{
					}
				}
			}
			return resultMas;
		}
		catch (UnauthorizedException)
		{
			throw;
		}
		catch (WebException webEx)
		{
			if (webEx.ToString().Contains("401"))
			{
				throw new UnauthorizedException();
			}
			else
			{
                Logger.WriteExceptionInfo(webEx, "Ошибка при посылке отправке CGI-запроса");
				return null;
			}
		}
		catch (Exception e)
		{
            Logger.WriteExceptionInfo(e, "Ошибка при посылке отправке CGI-запроса");
			return null;
		}
	}

	//формируем результирующую строку из массива строк ответа сервера
	public static string GetTextFromCache
		(CredentialCache credentials, string serverUrl, bool isWriteStringRemain = false)
	{
		string resultStr = null;
        // Each line is followed by lineEndSymbol, the last line included. Lines "a" and "b" give
        // "a\r\nb\r\n" when isWriteStringRemain is true and "ab" when it is false.
        string lineEndSymbol = isWriteStringRemain ? "\r\n" : string.Empty;
		try
		{
			// A CredentialCache can hold different credentials per URI prefix and authentication
			// scheme, and HttpWebRequest picks the matching entry.
			string[] lines = GetLinesFromCache(credentials, serverUrl);
			if (lines == null) return null;
			resultStr = string.Empty;
			foreach (string line in lines)
			{
				resultStr += line + lineEndSymbol;
			}
			return resultStr;
		}
		catch (UnauthorizedException)
		{
			throw;
		}
		catch (WebException webEx)
		{
			if (webEx.ToString().Contains("401"))
			{
				throw new UnauthorizedException();
			}
			else
			{
                Logger.WriteExceptionInfo(webEx, "Ошибка при посылке отправке CGI-запроса");
				return null;
			}
		}
		catch (Exception e)
		{
            Logger.WriteExceptionInfo(e, "Ошибка при посылке отправке CGI-запроса");
			return null;
		}
	}
	//формируем результирующую строку из массива строк ответа сервера
	public static string GetTextWithOptions
		(NetworkCredential credentials, string serverUrl, bool isWriteStringRemain = false, 
		bool changeCP = true, Encoding enc = null, string lineEnd = "\r\n",
		bool useBasicAuth = false,
	int readWriteTimeout = 15000)
	{
		string resultStr = null;
	    // lineEnd is used only when isWriteStringRemain is true; for example, lineEnd "\n" turns
	    // lines "a" and "b" into "a\nb\n".
	    string lineEndSymbol = isWriteStringRemain ? lineEnd : string.Empty;
		try
		{
			// enc, useBasicAuth and readWriteTimeout pass straight to GetLines. A null from it (a
			// non-401 web error, already logged) returns null here.
			string[] lines = GetLines(credentials, serverUrl, enc, useBasicAuth, readWriteTimeout);
			if (lines == null) return null;
			resultStr = string.Empty;
			foreach (string line in lines)
			{
				resultStr += line + lineEndSymbol;
			}
			return resultStr;
		}
		catch (UnauthorizedException)
		{
			throw;
		}
		catch (WebException webEx)
		{
			if (webEx.ToString().Contains("401"))
			{
				throw new UnauthorizedException();
			}
			else
			{
				// changeCP only decides whether the failure is logged; null is returned either
				// way.
				if (changeCP)
				{
                    Logger.WriteExceptionInfo(webEx, "Ошибка при посылке отправке CGI-запроса");
				}
				return null;
			}
		}
		catch (Exception e)
		{
			if (changeCP)
			{
                Logger.WriteExceptionInfo(e, "Ошибка при посылке отправке CGI-запроса");
			}
			return null;
		}
	}

	/// <summary>
	/// Posts form text through PostFormLines and joins the reply lines, adding "\r\n" after each
	/// line when isWriteStringRemainder is set. A "401" WebException becomes UnauthorizedException,
	/// and other failures are logged and give null.
	/// </summary>
	public static string PostFormText
		(NetworkCredential credentials, string serverUrl, string data, Encoding enc, bool isWriteStringRemainder = false)
	{
		string lineEndSymbol = isWriteStringRemainder ? "\r\n" : string.Empty;
		string resultStr = null;
		try
		{
			string[] lines = PostFormLines(credentials, serverUrl, data, enc);
			if (lines == null) return null;
			resultStr = string.Empty;
			foreach (string line in lines)
			{
				resultStr += line + lineEndSymbol;
			}
			return resultStr;
		}
		catch (UnauthorizedException)
		{
			throw;
		}
		catch (WebException webEx)
		{
			if (webEx.ToString().Contains("401"))
			{
				throw new UnauthorizedException();
			}
			else
			{
                Logger.WriteExceptionInfo(webEx, "Ошибка при посылке отправке CGI-запроса");
				return null;
			}
		}
		catch (Exception e)
		{
            Logger.WriteExceptionInfo(e, "Ошибка при посылке отправке CGI-запроса");
			return null;
		}
	}

	/// <summary>
	/// Posts raw bytes through PostBytesLines with the caller's content type, redirect rule and
	/// optional cookie, then joins the reply lines the same way as PostFormText.
	/// </summary>
	public static string PostBytesText
		(NetworkCredential credentials, string serverUrl, byte[] dataByte, Encoding enc, 
		bool isWriteStringRemainder = false, string contentType = "application/x-www-form-urlencoded",
        bool enableAutoRedirect = true, string cookie = null
		)
	{
		string lineEndSymbol = isWriteStringRemainder ? "\r\n" : string.Empty;
		string resultStr = null;
		try
		{
			string[] lines = PostBytesLines(credentials, serverUrl, dataByte, enc, contentType, enableAutoRedirect, cookie);
			if (lines == null) return null;
			resultStr = string.Empty;
			foreach (string line in lines)
			{
				resultStr += line + lineEndSymbol;
			}
			return resultStr;
		}
		catch (UnauthorizedException)
		{
			throw;
		}
		catch (WebException webEx)
		{
			if (webEx.ToString().Contains("401"))
			{
				throw new UnauthorizedException();
			}
			else
			{
                Logger.WriteExceptionInfo(webEx, "Ошибка при посылке отправке CGI-запроса");
				return null;
			}
		}
		catch (Exception e)
		{
            Logger.WriteExceptionInfo(e, "Ошибка при посылке отправке CGI-запроса");
			return null;
		}
	}

	/// <summary>
	/// Posts form text with a Cookie header through PostLinesWithCookie and joins the reply lines,
	/// so it inherits that helper's keep-alive connection and 15-second timeouts.
	/// </summary>
	public static string PostCookieText
		(NetworkCredential credentials, string serverUrl, string data, Encoding enc,
        string cookie, bool isWriteStringRemainder = false)
	{
		string lineEndSymbol = isWriteStringRemainder ? "\r\n" : string.Empty;
		string resultStr = null;
		try
		{
			string[] lines = PostLinesWithCookie(credentials, serverUrl, data, enc, cookie);
			if (lines == null) return null;
			resultStr = string.Empty;
			foreach (string line in lines)
			{
				resultStr += line + lineEndSymbol;
			}
			return resultStr;
		}
		catch (UnauthorizedException)
		{
			throw;
		}
		catch (WebException webEx)
		{
			if (webEx.ToString().Contains("401"))
			{
				throw new UnauthorizedException();
			}
			else
			{
                Logger.WriteExceptionInfo(webEx, "Ошибка при посылке отправке CGI-запроса");
				return null;
			}
		}
		catch (Exception e)
		{
            Logger.WriteExceptionInfo(e, "Ошибка при посылке отправке CGI-запроса");
			return null;
		}
	}

	/// <summary>
	/// Sends a PUT through PutLines and joins the reply lines, adding "\r\n" after each line only
	/// when isWriteStringRemainder is true.
	/// </summary>
	public static string PutText
		(NetworkCredential credentials, string Url, string data, string contentType, Encoding enc, 
		bool isWriteStringRemainder = false, bool changeCP = true)
	{
		string lineEndSymbol = isWriteStringRemainder ? "\r\n" : string.Empty;
		string resultStr = null;
		try
		{
			string[] lines = PutLines
				(credentials, Url, data, contentType, enc);
			if (lines == null) return null;
			resultStr = string.Empty;
			foreach (string line in lines)
			{
				resultStr += line + lineEndSymbol;
			}
			return resultStr;
		}
		catch (UnauthorizedException)
		{
			throw;
		}
		catch (WebException webEx)
		{
			if (webEx.ToString().Contains("401"))
			{
				throw new UnauthorizedException();
			}
			else
			{
                Logger.WriteExceptionInfo(webEx, "Ошибка при посылке отправке CGI-запроса");
				return null;
			}
		}
		catch (Exception e)
		{
            Logger.WriteExceptionInfo(e, "Ошибка при посылке отправке CGI-запроса");
			return null;
		}
	}

	/// <summary>
	/// GETs with a Cookie header through GetLinesWithCookie and joins the reply lines with the same
	/// error mapping as the other text wrappers.
	/// </summary>
	public static string GetTextWithCookie
		(NetworkCredential credentials, string serverUrl, string cookie,
		bool isWriteStringRemainder = false)
	{
		string lineEndSymbol = isWriteStringRemainder ? "\r\n" : string.Empty;

		string resultStr = null;
		try
		{
			string[] lines = GetLinesWithCookie(credentials, serverUrl, cookie);
			if (lines == null) return null;
			resultStr = string.Empty;
			foreach (string line in lines)
			{
				resultStr += line + lineEndSymbol;
			}
			return resultStr;
		}
		catch (UnauthorizedException)
		{
			throw;
		}
		catch (WebException webEx)
		{
			if (webEx.ToString().Contains("401"))
			{
				throw new UnauthorizedException();
			}
			else
			{
                Logger.WriteExceptionInfo(webEx, "Ошибка при посылке отправке CGI-запроса");
				return null;
			}
		}
		catch (Exception e)
		{
            Logger.WriteExceptionInfo(e, "Ошибка при посылке отправке CGI-запроса");
			return null;
		}
	}
    
	#region "Put XML to URL, Parse Response to XMLDocument"
	//отправка данных (xml) серверу и чтение результата (xml)

	public static XmlDocument PutXmlDocument(
                    string url, XmlDocument requestDataDocument, NetworkCredential credentials)
	{
		try
		{
			Logger.WriteInfo("Отправка PUT-запроса: XML с параметрами камеры");
			// Sends the document's OuterXml as application/xml in UTF-8. The reply lines are
			// joined with no separator, so line breaks in the reply are dropped before parsing.
			string responseString = PutText(
				credentials, url, requestDataDocument.OuterXml,
				"application/xml", Encoding.UTF8, false, true
			);
			Logger.WriteInfo("Результат PUT-запроса: " + responseString);
			var responseXmlInfo = new XmlDocument();
			// With XmlResolver set to null, LoadXml resolves no external DTDs or entities.
			responseXmlInfo.XmlResolver = null;
			// A null or non-XML reply makes LoadXml throw, and the last catch logs only the
			// message and returns null.
			responseXmlInfo.LoadXml(responseString);
			return responseXmlInfo;
		}
		catch (UnauthorizedException)
		{
			throw;
		}
		catch (WebException webEx)
		{
			if (webEx.ToString().Contains("401"))
			{
				throw new UnauthorizedException();
			}
			else
			{
                Logger.WriteExceptionInfo(webEx, "Ошибка при посылке отправке CGI-запроса");
				return null;
			}
		}
		catch (Exception e)
		{
			Logger.WriteInfo("Ошибка при отправке PUT-запроса: " + e.Message);
			return null;
		}
	}

	/// <summary>
	/// Fetches and parses XML straight from url through XmlReader, passing the credentials via an
	/// XmlUrlResolver. No HttpWebRequest is built here, so the timeout and proxy settings of
	/// CreateRequest do not apply.
	/// </summary>
	public static XmlDocument LoadXmlDocument(string url, ICredentials credentials)
	{
		try
		{
			//учетные данные для запроса документа
			var resolver = new XmlUrlResolver();
			resolver.Credentials = credentials;

			var settings = new XmlReaderSettings();
			settings.XmlResolver = resolver;
			// Prohibit makes the reader throw on any DOCTYPE, and the general catch turns that
			// into a log entry and null.
			settings.DtdProcessing = DtdProcessing.Prohibit;

			XmlDocument xmlDoc;
			using (XmlReader reader = XmlReader.Create(url, settings))
			{
				Logger.WriteInfo("Получение XML с информацией о каналах PSIA устройства. GET-запрос: " + url);
				// MoveToContent skips the XML declaration, comments and whitespace, leaving the
				// reader on the root element.
				reader.MoveToContent();

				xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(reader);
				reader.Close();
			}
			return xmlDoc;
		}
		catch (UnauthorizedException)
		{
			throw;
		}
		catch (WebException webEx)
		{
			if (webEx.ToString().Contains("401"))
			{
				throw new UnauthorizedException();
			}
			else
			{
				Logger.WriteExceptionInfo(webEx, "Ошибка при посылке отправке CGI-запроса");
				return null;
			}
		}
		catch (Exception e)
		{
			Logger.WriteInfo("Ошибка при получение XML с информацией о каналах PSIA устройства: " + e.Message);
			return null;
		}
	}

	#endregion


	#region get\Post запрос с получение заголовков ответа сервера

	/// <summary>
	/// Posts form data and returns only the response headers as a name-to-value map; the body is
	/// never read. The cookie is added only when it is non-empty, and the proxy is removed only
	/// when UrlQueryBuilder.IsSupported.
	/// </summary>
	public static Dictionary<string, string> PostForHeaders
		(NetworkCredential credentials, string serverUrl, string data, Encoding enc, string cookie = "")
	{
		try
		{
			byte[] dataByte = enc.GetBytes(data);

			var result = new Dictionary<string, string>();
			var req = (HttpWebRequest)WebRequest.Create(serverUrl);

			req.Method = "POST";
			req.KeepAlive = false;
			req.Accept = "*/*";
			req.ContentLength = dataByte.Length;
			req.ContentType = "application/x-www-form-urlencoded";
			if (UrlQueryBuilder.IsSupported)
				req.Proxy = null;

			req.Timeout = 30000;
			req.ReadWriteTimeout = 30000;
			req.ServicePoint.Expect100Continue = false;

			if (!string.IsNullOrEmpty(cookie))
			{
				req.Headers.Add(HttpRequestHeader.Cookie, cookie);
			}
			if (credentials != null)
			{
				req.PreAuthenticate = true;
				req.Credentials = credentials;
			}
			Stream requestStream = req.GetRequestStream();
			requestStream.Write(dataByte, 0, dataByte.Length);
			requestStream.Close();

			// The response is closed once its headers have been copied.
			var resp = (HttpWebResponse)req.GetResponse();

			// Enumerating a WebHeaderCollection yields header names, and the indexer returns all
			// values of that name joined by commas.
			foreach (object l in resp.Headers)
			{
				result.Add(l.ToString(), resp.Headers[l.ToString()]);
			}
			resp.Close();
			return result;
		}
		catch (UnauthorizedException)
		{
			throw;
		}
		catch (WebException webEx)
		{
			if (webEx.ToString().Contains("401"))
			{
				throw new UnauthorizedException();
			}
			else
			{
                Logger.WriteExceptionInfo(webEx, "Ошибка при посылке отправке CGI-запроса");
				return null;
			}
		}
		catch (Exception e)
		{
			Logger.WriteExceptionInfo(e, "Ошибка при попытке получить заголовки HTTP-ответа");
			return null;
		}
	}

    /// <summary>
    /// The GET counterpart of PostForHeaders, built on CreateRequest. With enableAutoRedirect
    /// false, the headers of a 3xx reply itself, such as Location, are returned.
    /// </summary>
    public static Dictionary<string, string> GetHeaders
        (NetworkCredential credentials, string serverUrl, bool enableAutoRedirect = true)
	{
		try
		{
			HttpWebRequest req = CreateRequest(serverUrl);
			req.AllowAutoRedirect = enableAutoRedirect;

			if (credentials != null)
			{
				req.PreAuthenticate = true;
				req.Credentials = credentials;
			}

			var resp = (HttpWebResponse)req.GetResponse();

			var result = new Dictionary<string, string>();
			foreach (object l in resp.Headers)
			{
				result.Add(l.ToString(), resp.Headers[l.ToString()]);
			}
			resp.Close();

			return result;
		}
		catch (UnauthorizedException)
		{
			throw;
		}
		catch (WebException webEx)
		{
			if (webEx.ToString().Contains("401"))
			{
				throw new UnauthorizedException();
			}
			else
			{
                Logger.WriteExceptionInfo(webEx, "Ошибка при посылке отправке CGI-запроса");
				return null;
			}
		}
		catch (Exception e)
		{
			Logger.WriteExceptionInfo(e, "Ошибка при попытке получить заголовки HTTP-ответа");
			return null;
		}
	}

	#endregion

	/// <summary>
	/// Posts form data and returns the open response stream without closing the response. The proxy
	/// is always removed here, not only when UrlQueryBuilder.IsSupported. A "401" WebException
	/// becomes UnauthorizedException; other failures are logged and give null.
	/// </summary>
	public static Stream PostForStream(
		ICredentials credentials, string serverUrl, string data, Encoding enc, bool expect100 = false)
	{

		try
		{
			byte[] dataByte = enc.GetBytes(data);
			var req = (HttpWebRequest)WebRequestFactory.CreatePostRequest(new RequestSettings(serverUrl, expect100));

			req.Method = "POST";
			req.KeepAlive = false;
			req.Accept = "*/*";
			req.ContentLength = dataByte.Length;
			req.ContentType = "application/x-www-form-urlencoded";
			req.Proxy = null;

			req.Timeout = 30000;
			req.ReadWriteTimeout = 30000;
			req.ServicePoint.Expect100Continue = false;
			if (credentials != null)
			{
				req.PreAuthenticate = true;
				req.Credentials = credentials;
			}
			Stream requestStream = req.GetRequestStream();
			requestStream.Write(dataByte, 0, dataByte.Length);
			requestStream.Close();

			// Closing the returned stream is what releases the response and its connection, so
			// that duty passes to the caller.
			return ((HttpWebResponse)req.GetResponse()).GetResponseStream();
		}
		catch (WebException webEx)
		{
			if (webEx.ToString().Contains("401"))
			{
				throw new UnauthorizedException();
			}
			else
			{
                Logger.WriteExceptionInfo(webEx, "Ошибка при посылке отправке CGI-запроса");
				return null;
			}
		}
		catch (Exception e)
		{
            Logger.WriteExceptionInfo(e, "F26E72B7-EA51-4DFD-B3D2-62D507A4172B");
			return null;
		}
	}

	/// <summary>
	/// Возвращает заголовки ответа (ключи в нижнем регистре)
	/// и поток ответа, Response не закрывается
	/// </summary>
	/// <param name="credentials"></param>
	/// <param name="serverUrl"></param>
	/// <param name="data"></param>
	/// <param name="enc"></param>
	/// <param name="responseHeaders"></param>
	/// <param name="useBasicAuth"></param>
	/// <param name="cookie"></param>
	/// <param name="expect100"></param>
	/// <returns></returns>
	public static Stream PostForStream(ICredentials credentials, string serverUrl, string data, Encoding enc,
		out Dictionary<string, string> responseHeaders,
		bool useBasicAuth = false,
		string cookie = null,
		bool expect100 = false)
	{
		// Nothing is caught here, so a WebException from GetRequestStream or GetResponse reaches
		// the caller unchanged.
		responseHeaders = new Dictionary<string, string>();
		byte[] dataByte = enc.GetBytes(data);
		var req = (HttpWebRequest)WebRequestFactory.CreatePostRequest(new RequestSettings(serverUrl, expect100));

		req.Method = "POST";
		req.KeepAlive = false;
		req.Accept = "*/*";
		req.ContentLength = dataByte.Length;
		req.UserAgent = UrlQueryBuilder.ProductName;
		req.ContentType = "application/x-www-form-urlencoded";
		// Any non-null cookie is added, the empty string included.
		if (cookie != null)
			req.Headers.Add(HttpRequestHeader.Cookie, cookie);

		req.Proxy = null;

		req.Timeout = 30000;
		req.ReadWriteTimeout = 30000;
		req.ServicePoint.Expect100Continue = false;

		if (credentials != null)
		{
			if (useBasicAuth)
			{
				var cred = credentials as NetworkCredential;
				// With useBasicAuth, credentials that are not a NetworkCredential end the call
				// with null before any request is sent, and responseHeaders is left empty.
				if (cred == null)
					return null;

				if (!string.IsNullOrEmpty(cred.UserName) || !string.IsNullOrEmpty(cred.Password))
				{
					string authInfo = AuthenticationHelper.ComputeBasicAuthToken(cred.UserName, cred.Password);
					req.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", authInfo));
				}
			}

			// The credentials are attached in both modes, in addition to any Basic header added
			// above.
			req.PreAuthenticate = true;
			req.Credentials = credentials;
		}

		var requestStream = req.GetRequestStream();
		requestStream.Write(dataByte, 0, dataByte.Length);
		requestStream.Close();

		var resp = (HttpWebResponse)req.GetResponse();

		// Lowercasing means "Content-Type" is stored as "content-type", so callers must look keys
		// up in lower case.
		foreach (var o in resp.Headers)
			responseHeaders.Add(o.ToString().ToLower(), resp.Headers[o.ToString()]);
		return resp.GetResponseStream();
	}

	/// <summary>
	/// не закрывает Response
	/// </summary>
	/// <param name="credentials"></param>
	/// <param name="serverUrl"></param>
	/// <param name="responseHeaders"></param>
	/// <param name="useBasicAuth"></param>
	/// <param name="expect100"></param>
	/// <returns></returns>
	public static Stream GetStreamWithHeaders(ICredentials credentials, string serverUrl,
		out Dictionary<string, string> responseHeaders,
		bool useBasicAuth, bool expect100)
	{
		// Handles headers and credentials the same way as the second PostForStream, but for a GET
		// built by CreateRequest with a 15000 ms timeout and the given expect100.
		responseHeaders = new Dictionary<string, string>();

		HttpWebRequest req = CreateRequest(serverUrl, 15000, expect100);
		req.UserAgent = UrlQueryBuilder.ProductName;
		// MutualAuthRequested asks the server to authenticate as well but does not fail the
		// request when it does not.
		req.AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;

		if (credentials != null)
		{
			if (useBasicAuth)
			{
				var cred = credentials as NetworkCredential;
				if (cred == null)
					return null;

				if (!string.IsNullOrEmpty(cred.UserName) || !string.IsNullOrEmpty(cred.Password))
				{
					string authInfo = AuthenticationHelper.ComputeBasicAuthToken(cred.UserName, cred.Password);
					req.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", authInfo));
				}
			}

			req.PreAuthenticate = true;
			req.Credentials = credentials;
		}

		var resp = (HttpWebResponse)req.GetResponse();

		foreach (var o in resp.Headers)
			responseHeaders.Add(o.ToString().ToLower(), resp.Headers[o.ToString()]);
		// The stream is returned open, and the caller closes it to release the response.
		Stream stream = resp.GetResponseStream();
		return stream;
	}
}
