/*
 * A base class for HTTP-fed frame sources. OpenStream makes one Digest-authenticated GET to Path2
 * and exposes the body as ResponseStream for subclasses to read, and ClearSources tears the
 * connection down.
 */
using System.IO; 
using System.Threading; 
using System.Net; 
using Gardalor.Frames; 
using Gardalor.Frames.Video; 
using Gardalor; 
using Gardalor.RealTimeFrameProviding; 
using Basic.Device.CameraService; 
using Basic.Utils.Cgi; 
using Basic.Utils.Network; 
using System.Web; 

public abstract class HttpStreamSourceBase3: FrameProviderBase3 
{ 

    protected Stream ResponseStream; 

    protected int TimeoutMilliseconds; 

    private WebRequest webRequest; 

    private WebResponse webResponse; 

    public HttpStreamSourceBase3(ConnectionParameters conParams, SubStreamParameters subParams) 
        : base(conParams, subParams) 
    { 
        // The timeout is 15000 ms, or 45000 ms when IsNarrow is set.
        TimeoutMilliseconds = 15 * 1000; 
        if (IsNarrow) 
        { 
            TimeoutMilliseconds *= 3; 
        } 
    } 

    /// <summary>
    /// GetResponse blocks until the camera answers. Any failure propagates to the caller rather
    /// than returning false.
    /// </summary>
    protected override bool OpenStream(System.Threading.CancellationToken cancelToken) 
    { 
        HttpStreamSourceBase3 self = this; 
        CgiRequest2 uri = new CgiRequest2(base.ConParams, Path2); 
        uri.SetAuthenticationType(WebRequestAuthenticationType.Digest); 
        self.webRequest = WebRequestFactory.CreateWebRequest(uri); 
        webResponse = webRequest.GetResponse(); 
        ResponseStream = webResponse.GetResponseStream(); 
        return true; 
    } 

    /// <summary>
    /// Aborting the request first cancels anything still in progress before the stream and response
    /// are released. Each field is nulled afterwards, so a second call does nothing.
    /// </summary>
    protected override void ClearSources() 
    { 
        if (webRequest != null) 
        { 
            webRequest.Abort(); 
            webRequest = null; 
        } 
        if (ResponseStream != null) 
        { 
            ResponseStream.Dispose(); 
            ResponseStream = null; 
        } 
        if (webResponse != null) 
        { 
            webResponse.Close(); 
            webResponse = null; 
        } 
    } 
} 
