/*
 * Provides an abstract base that opens an HTTP GET stream to ContentBase for frame providers.
 * TryConnect makes up to three attempts: a plain request, then one with a Basic Authorization
 * header, then one with Digest credentials. Each later attempt runs only when the previous
 * exception message contains "401". A successful attempt leaves Request, mWebResponse and
 * ResponseStream set for use by subclasses. CloseConnection releases all three and clears them.
 */
using System;
using System.Net;
using System.Threading;
using System.IO;
using Gardalor.RealTimeFrameProviding;

public abstract class HttpContentTemplateServer : FrameProviderBase3
{
	protected HttpWebRequest Request;
	protected HttpWebResponse mWebResponse;
	protected Stream ResponseStream;
	protected int TimeoutMs;

	public HttpContentTemplateServer(ConnectionParameters conParams, SubStreamParameters subParams)
	: base(conParams, subParams)
	{
		// The timeout is 15 seconds, or 45 seconds when UrlHasRelative is true. It is applied to
		// both the connect timeout and the read/write timeout.
		TimeoutMs = 15000;
		if(UrlHasRelative())
			TimeoutMs *= 3;
	}

	protected override bool TryConnect(CancellationToken cToken)
	{
		// Each connection gets a new stream id and restarts timestamps from zero.
		StreamId = Guid.NewGuid();
		FrameTimestamp = 0;
		
		try {
			Logger.Log("Установка HTTP-соединения с хостом. GET-запрос: " + ContentBase);
			Request = (HttpWebRequest)WebRequest.Create(ContentBase);
			Request.Method = "GET";
			Request.UserAgent = ClientInfo.UserAgent;
			Request.Timeout = TimeoutMs;
			Request.ReadWriteTimeout = TimeoutMs;
			if(ClientInfo.IgnoreProxySettings())
				Request.Proxy = null;
			mWebResponse = (HttpWebResponse)Request.GetResponse();
			ResponseStream = mWebResponse.GetResponseStream();
			return true;
		}
		catch(System.Exception e1) {
			// The error response is closed so its underlying connection is released before the
			// retry.
			if(e1 is WebException && ((WebException)e1).Response != null)
				((WebException)e1).Response.Close();
			if(!e1.Message.Contains("401")) {
				return false;
			}
			
			try {
				Request = (HttpWebRequest)WebRequest.Create(ContentBase);
				Request.Method = "GET";
				Request.UserAgent = ClientInfo.UserAgent;
				Request.Timeout = TimeoutMs;
				Request.ReadWriteTimeout = TimeoutMs;
				if(ClientInfo.IgnoreProxySettings())
					Request.Proxy = null;
				// With an empty user name and password, no header is added and this retry repeats
				// the plain request.
				if(!String.IsNullOrEmpty(Credentials2.UserName) || !String.IsNullOrEmpty(Credentials2.Password))
				{
					string encoded = AuthenticationHelper.ComputeBasicAuthToken(Credentials2.UserName, Credentials2.Password);
					Request.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", encoded));
				}
				Logger.Log("Установка HTTP-соединения с хостом. GET-запрос: " + ContentBase);
				mWebResponse = (HttpWebResponse)Request.GetResponse();
				ResponseStream = mWebResponse.GetResponseStream();
				return true;
			}
			catch(System.Exception e2) {
				if(e2 is WebException && ((WebException)e2).Response != null)
					((WebException)e2).Response.Close();
				if(!e2.Message.Contains("401")) {
					return false;
				}
			}
			
			try {
				Logger.Log("Установка HTTP-соединения с хостом. GET-запрос: " + ContentBase);
				Request = (HttpWebRequest)WebRequest.Create(ContentBase);
				Request.Method = "GET";
				Request.UserAgent = ClientInfo.UserAgent;
				Request.Timeout = TimeoutMs;
				Request.ReadWriteTimeout = TimeoutMs;
				if(ClientInfo.IgnoreProxySettings())
					Request.Proxy = null;
				if(!String.IsNullOrEmpty(Credentials2.UserName) || !String.IsNullOrEmpty(Credentials2.Password)) {
					Uri myUri = new Uri(ContentBase);
					CredentialCache cache = new CredentialCache();
					cache.Add(new Uri(myUri.GetLeftPart(UriPartial.Authority)), "Digest", Credentials2);
					Request.Credentials = cache;
				}
				mWebResponse = (HttpWebResponse)Request.GetResponse();
				ResponseStream = mWebResponse.GetResponseStream();
				return true;
			}
			catch(System.Exception) {
				return false;
			}
		}
	}

	protected override void CloseConnection()
	{
		// Each field is nulled after release, so a second call does nothing.
		if(Request != null) {
			Request.Abort();
			Request = null;
		}

		if(ResponseStream != null) {
			ResponseStream.Close();
			ResponseStream = null;
		}

		if(mWebResponse != null) {
			mWebResponse.Close();
			mWebResponse = null;
		}
	}
}
