using System.IO;
using System.Net;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

// IWebRequest/IWebResponse and the connector's CreateWebRequest, as 006's G711AudioStream and RtspPortResolver name a
// request to a path of the channel's device (Method set, GetResponse, Close; the answer's StatusCode and GetBody), on the
// built WebRequestFactory/RequestSettings request (the one RtspPortResolver's direct branch makes), so the connector takes
// the channel's parameters (README).
public interface IWebRequest
{
    string Method { get; set; }

    IWebResponse GetResponse();

    void Close();
}

public interface IWebResponse
{
    HttpStatusCode StatusCode { get; }

    string GetBody();
}

public static class DeviceWebRequests
{
    public static IWebRequest CreateWebRequest(this ITcpClientFactory connector, ConnectionParameters conParams, string path)
    {
        return new DeviceWebRequest(WebRequestFactory.CreateWebRequest(new RequestSettings(conParams, path)));
    }

    private sealed class DeviceWebRequest : IWebRequest, IWebResponse
    {
        private readonly WebRequest _request;
        private HttpWebResponse _response;
        private HttpStatusCode _statusCode;

        public DeviceWebRequest(WebRequest request)
        {
            _request = request;
        }

        public string Method
        {
            get { return _request.Method; }
            set { _request.Method = value; }
        }

        public HttpStatusCode StatusCode
        {
            get { return _statusCode; }
        }

        // An answer other than 2xx is handed back with its status (the callers compare it), not thrown.
        public IWebResponse GetResponse()
        {
            try
            {
                _response = (HttpWebResponse)_request.GetResponse();
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                _response = (HttpWebResponse)e.Response;
            }
            _statusCode = _response.StatusCode;
            return this;
        }

        public string GetBody()
        {
            using (var reader = new StreamReader(_response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        public void Close()
        {
            if (_response != null)
                _response.Close();
        }
    }
}
