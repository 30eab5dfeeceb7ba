/*
 * Opens an HTTP GET response stream to the URL held in auxiliaryLabel, trying up to three requests
 * in turn: no authentication, then a Basic Authorization header, then Digest credentials. A later
 * attempt runs only when the previous one failed with an exception whose message contains "401";
 * any other failure returns false at once. The opened request, response and stream stay in
 * protected fields for subclasses to read, and ClearSources closes the response.
 */
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using System;
using System.IO;
using System.Net;
using System.Threading;

[Obsolete("Устарело, переходим на HttpClient", false)]
public abstract class LegacyHttpCameraStream : CameraStreamBase
{
	protected HttpWebRequest request;
	protected HttpWebResponse response;
	protected Stream stream;
	protected int timeoutMs;

	public LegacyHttpCameraStream(ConnectionParameters conParams, SubStreamParameters subParams) :
		base(conParams, subParams)
	{
		// Both the connect timeout and the read/write timeout use this value: 15000 ms normally
		// and 45000 ms when IsNarrow is true.
		timeoutMs = 15 * 1000; // miliseconds
		if (IsNarrow)
		{ // device provider
			timeoutMs *= 3;
		}
	}

	//*********************************************************************//
	protected override bool OpenStream(CancellationToken token)
	{
		// 1. First we try the most common authentication - ""
		try
		{
			request = (HttpWebRequest)WebRequest.Create(auxiliaryLabel);
			try
			{
				request.KeepAlive = false;

				request.Method = "GET";
				request.UserAgent = QueryStringHelper.ProductName;

				request.Timeout = timeoutMs;
				request.ReadWriteTimeout = timeoutMs;

				if (UrlQueryBuilder.DoNotUseProxy)
				{
					request.Proxy = null;
				}

				LogFacade.LogDebugMessage("Установка HTTP-соединения с хостом. GET-запрос: " + auxiliaryLabel);
				response = (HttpWebResponse)request.GetResponse();
				stream = response.GetResponseStream();
			}
			catch
			{
				// Aborting releases the failed request before the exception is rethrown to the
				// outer catch, which decides whether another attempt runs.
				request.Abort();
				throw;
			}
			return true;
		}
		catch (Exception ex)
		{
			// The check is a text match on the message, so an HTTP 401 reported as a WebException
			// moves on to the next scheme, while a timeout or name-resolution failure ends the
			// method with false.
			if (!ex.Message.Contains("401"))
			{ // unknown error
				return false;
			}
		}

		// 2. Second we try "basic" authetification
		try
		{
			request = (HttpWebRequest)WebRequest.Create(auxiliaryLabel);
			try
			{
				request.KeepAlive = false;

				request.Method = "GET";
				request.UserAgent = QueryStringHelper.ProductName;

				request.Timeout = timeoutMs;
				request.ReadWriteTimeout = timeoutMs;

				if (UrlQueryBuilder.DoNotUseProxy)
				{
					request.Proxy = null;
				}

				// Credentials are added only when a user name or password is non-empty; otherwise
				// this attempt sends the same request as the first. If credentials is null, the
				// access throws, the message lacks "401" and the method returns false.
				if (!string.IsNullOrEmpty(credentials.UserName) || !string.IsNullOrEmpty(credentials.Password))
				{
					string authToken = AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName, credentials.Password);
					request.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", authToken));
				}

				LogFacade.LogDebugMessage("Установка HTTP-соединения с хостом. GET-запрос: " + auxiliaryLabel);
				response = (HttpWebResponse)request.GetResponse();
				stream = response.GetResponseStream();
			}
			catch
			{
				request.Abort();
				throw;
			}
			return true;
		}
		catch (Exception ex)
		{
			if (!ex.Message.Contains("401"))
			{ // unknown error
				return false;
			}
		}

		// 3. Third we try "digest" authetification
		try
		{
			request = (HttpWebRequest)WebRequest.Create(auxiliaryLabel);
			try
			{
				request.KeepAlive = false;

				request.Method = "GET";
				request.UserAgent = QueryStringHelper.ProductName;

				request.Timeout = timeoutMs;
				request.ReadWriteTimeout = timeoutMs;

				if (UrlQueryBuilder.DoNotUseProxy)
				{
					request.Proxy = null;
				}

				// установим digest
				if (!string.IsNullOrEmpty(credentials.UserName) || !string.IsNullOrEmpty(credentials.Password))
				{
					Uri uri = new Uri(auxiliaryLabel);
					CredentialCache credentialCache = new CredentialCache();
					// The Digest entry is keyed by the URL's scheme, host and port with path and
					// query dropped, so it applies to any path on that server.
					credentialCache.Add(new Uri(uri.GetLeftPart(UriPartial.Authority)), "Digest", credentials);
					request.Credentials = credentialCache;
				}

				LogFacade.LogDebugMessage("Установка HTTP-соединения с хостом. GET-запрос: " + auxiliaryLabel);
				response = (HttpWebResponse)request.GetResponse();
				stream = response.GetResponseStream();
			}
			catch
			{
				request.Abort();
				throw;
			}
			return true;
		}
		catch (Exception ex)
		{
			// Only the third attempt logs its exception; earlier failures are either retried or
			// end the method without logging.
			LogFacade.LogDebugException(ex, "EE2DD98E-8DC4-4A56-A2D1-4CA4452A7B21");
		}
		return false;
	}

	protected override void ClearSources()
	{
		if (response != null)
		{
			response.Close();
			response = null;
		}
	}
}
