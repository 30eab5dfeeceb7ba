using System;
using System.Net;
using System.IO;
using System.Threading;

using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.Vivotek.Basic.Parser;
using MideDor.DevCon;

public abstract class HttpStreamProvider6 :
    FrameProviderBase3
{
    protected HttpWebRequest HttpRequest;
    protected HttpWebResponse _webResponse;
    protected Stream ResponseStream;
    protected int TimeoutMs;

    public HttpStreamProvider6(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        TimeoutMs = 15000;

		if (base.UseRelativeTimeoutFactor())
		{
			TimeoutMs *= 3;
		}
    }

    protected override bool Connect(CancellationToken c)
    {
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;

        Logger.Log("Установка HTTP-соединения с хостом. GET-запрос: "
            + ContentBase);
        HttpRequest = (HttpWebRequest)WebRequest.Create(ContentBase);
        HttpRequest.Method = WebRequestMethods.Http.Get;
        HttpRequest.UserAgent = ClientInfo.UserAgent;
        HttpRequest.Timeout = TimeoutMs;
        HttpRequest.ReadWriteTimeout = TimeoutMs;

        if (ClientInfo.IgnoreHttpsProxy())
            HttpRequest.Proxy = null;//отключить использование прокси

        if (!string.IsNullOrEmpty(Credentials2.UserName) || !string.IsNullOrEmpty(Credentials2.Password))
        {
            string code = BasicAuthEncoder.EncodeBasic(Credentials2.UserName, Credentials2.Password);
            HttpRequest.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", code));
        }

        _webResponse = (HttpWebResponse)HttpRequest.GetResponse();
        ResponseStream = _webResponse.GetResponseStream();

        return true;
    }

    protected override void Disconnect()
    {
        if (HttpRequest != null)
        {
            HttpRequest.Abort();
            HttpRequest = null;
        }
        if (ResponseStream != null)
        {
            ResponseStream.Close();
            ResponseStream = null;
        }
        if (_webResponse != null)
        {
            _webResponse.Close();
            _webResponse = null;
        }
    }
}
