/*
 * Base for frame providers that fetch their data through a single HTTP GET whose response stream
 * feeds the frame readers. The constructor sets a 15000 ms timeout, tripled to 45000 ms when
 * HandleServerCrashes returns true. ConnectToServer starts new stream ids and waits on a shared
 * "First" event so that connects to the host run one after another. It then sends the request and
 * stores the response stream. Reset releases request, stream and response and nulls them so that
 * ConnectToServer can run again.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Gardalor.RealTimeFrameProviding;

public abstract class HttpStreamProvider5 : FrameProviderBase3
{
	protected HttpWebRequest _httpRequest;

	/// <summary>HTTP-ответ</summary>
	protected HttpWebResponse _httpResponse;

	/// <summary>Входной поток для видеокадров</summary>
	protected Stream _dataInput;

	/// <summary>Таймаут чтения request/response, мс</summary>
	protected int _toutMS;

	public HttpStreamProvider5(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		_toutMS = 15000;
		if (base.HandleServerCrashes())
		{
			_toutMS *= 3;
		}
	}

	/// <summary>Установить HTTP-соединение</summary>
	protected override bool ConnectToServer(CancellationToken cancel)
	{
		// New ids and zeroed timestamps mark frames after a reconnect as a new stream.
		StreamId = Guid.NewGuid();
		FrameTimestamp = 0L;
		MetadataStreamId = Guid.NewGuid();
		MetadataTimestamp = 0L;
		Logger.Log("Установка HTTP-соединения с хостом. GET-запрос: " + ContentBase);
		WaitHandle waitHandle = null;
		// TryAdd fails when another caller has already registered the event, and this call then
		// blocks until that caller sets it.
		if (!base.GetParticipants().TryAdd("First", new ManualResetEvent(initialState: false)))
		{
			waitHandle = (ManualResetEvent)base.GetParticipants().Get("First");
			if (waitHandle != null)
			{
				((ManualResetEvent)base.GetParticipants().Get("First")).WaitOne();
			}
		}
		try
		{
			_httpRequest = (HttpWebRequest)WebRequest.Create(ContentBase);
			_httpRequest.Method = "GET";
			_httpRequest.UserAgent = ClientInfo.UserAgent;
			_httpRequest.Timeout = _toutMS;
			_httpRequest.ReadWriteTimeout = _toutMS;
			if (ClientInfo.NoProxyForReadingFrames())
			{
				_httpRequest.Proxy = null;
			}
			// Basic authorisation is sent when either the user name or the password is non-empty.
			if (!string.IsNullOrEmpty(Credentials2.UserName) || !string.IsNullOrEmpty(Credentials2.Password))
			{
				string credentials = AuthenticationHelper.ComputeBasicAuthToken(Credentials2.UserName, Credentials2.Password);
				_httpRequest.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", credentials));
			}
			_httpResponse = (HttpWebResponse)_httpRequest.GetResponse();
			_dataInput = _httpResponse.GetResponseStream();
		}
		finally
		{
			// Setting the event in finally releases waiting callers even when GetResponse throws.
			// The event stays set afterwards, so later connects do not block.
			waitHandle = (ManualResetEvent)base.GetParticipants().Get("First");
			if (waitHandle != null)
			{
				((ManualResetEvent)base.GetParticipants().Get("First")).Set();
			}
		}
		// Failures surface as exceptions, so the result is true whenever the method returns.
		return true;
	}

	/// <summary>Закрыть HTTP-соединение.</summary>
	protected override void Reset()
	{
		if (_httpRequest != null)
		{
			_httpRequest.Abort();
			_httpRequest = null;
		}
		if (_dataInput != null)
		{
			_dataInput.Close();
			_dataInput = null;
		}
		if (_httpResponse != null)
		{
			_httpResponse.Close();
			_httpResponse = null;
		}
	}
}
