/*
 * Holds how HttpStreamClient sends its stream request: the HTTP method that picks the request
 * branch, the body text and its encoding, whether credentials go with the request, and a content
 * type string. The defaults are a GET with an empty body, UTF-8, no preemptive auth and no content
 * type.
 */
using System.Text;

using Basic.Exceptions;
using Basic.Protocols.Http;

using Gardalor.IpDevices.Exceptions;
using Gardalor.RealTimeFrameProviding;




public class HttpRequestSettings {
    private HttpRequestType method;
    private string message;
    private Encoding encoding;
    /// <summary>
    /// When true, HttpStreamClient.Open answers any failure of the first request by retrying with
    /// the raw credential instead of a Basic then Digest credential cache. A 401 on that retry ends
    /// in UnauthorizedException.
    /// </summary>
    private bool preemptiveAuth;
    private string contentType;
    public HttpRequestType Method {
        get {
            return this.method;
        }
        set {
            this.method = value;
        }
    }
    public string Message {
        get {
            return this.message;
        }
        set {
            this.message = value;
        }
    }
    public Encoding Encoding {
        get {
            return this.encoding;
        }
        set {
            this.encoding = value;
        }
    }
    public bool PreemptiveAuth {
        get {
            return this.preemptiveAuth;
        }
        set {
            this.preemptiveAuth = value;
        }
    }
    public string ContentType {
        get {
            return this.contentType;
        }
        set {
            this.contentType = value;
        }
    }
    public HttpRequestSettings() {
        this.Method = Basic.Protocols.Http.HttpRequestType.Get;
        this.Message = string.Empty;
        this.Encoding = System.Text.Encoding.UTF8;
        this.PreemptiveAuth = false;
        this.ContentType = null;
    }
}
