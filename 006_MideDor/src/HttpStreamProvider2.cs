/*
 * Opens an HTTP GET stream for the frame provider and tears it down again. OpenStream builds a
 * request to auxiliaryLabel with the product user agent, the instance timeout, an optional proxy
 * bypass and Basic authentication, then blocks on GetResponse and keeps the response stream for
 * reading. ClearSources releases the request, stream and response and nulls each field, so calling
 * it again does nothing.
 */
using System;
using System.Net;
using System.Threading;
using Gardalor.RealTimeFrameProviding;

public abstract class HttpStreamProvider2 : LegacyFrameProvider
{
	protected HttpWebRequest Request;
	protected HttpWebResponse _httpResponse;
	protected System.IO.Stream ResponseStream;
	protected int Timeout;

	public HttpStreamProvider2 (ConnectionParameters conParams,
		SubStreamParameters subParams)
			: base (conParams, subParams)
	{
		Timeout = 15000;
		// The IsGardalorOrig variant waits three times longer, 45000 ms instead of 15000.
		if (IsNarrow)
			Timeout = Timeout * 3;
	}

	/// <summary>
	/// Gives every connection a fresh session id and resets startTicks; a failed GetResponse throws
	/// instead of returning false.
	/// </summary>
	protected override bool OpenStream (CancellationToken cancellat)
	{
		sessionId = Guid.NewGuid ();
		startTicks = 0L;
		LogFacade.LogDebugMessage("Установка HTTP-соединения с хостом. GET-запрос: " + auxiliaryLabel);
		Request = (HttpWebRequest)WebRequest.Create (auxiliaryLabel);
		Request.Method = "GET";
		Request.UserAgent = QueryStringHelper.ProductName;
		Request.Timeout = Timeout;
		// ReadWriteTimeout also bounds each read on the response stream, so a stalled stream fails
		// after Timeout milliseconds.
		Request.ReadWriteTimeout = Timeout;
		if (UrlQueryBuilder.DoNotUseProxy)
			Request.Proxy = null;

		// Authorization is sent if either the name or the password is non-empty.
		if (!string.IsNullOrEmpty (credentials.UserName) || !string.IsNullOrEmpty (credentials.Password))
		{
			string authInfo = AuthenticationHelper.ComputeBasicAuthToken (credentials.UserName, credentials.Password);
			Request.Headers.Add (HttpRequestHeader.Authorization, string.Format ("Basic {0}", authInfo));
		}
		_httpResponse = (HttpWebResponse)Request.GetResponse ();
		ResponseStream = _httpResponse.GetResponseStream ();
        return true;
	}

    /// <summary>
    /// The request is aborted before the stream and response are closed.
    /// </summary>
    protected override void ClearSources()
    {
		if (Request != null)
		{
			Request.Abort();
			Request = null;
		}
		if (ResponseStream != null)
		{
			ResponseStream.Close();
			ResponseStream = null;
		}
		if (_httpResponse != null)
		{
			_httpResponse.Close();
			_httpResponse = null;
		}
    }
}
