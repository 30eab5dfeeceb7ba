/*
 * Forwards an incoming HTTP request to a target server and writes the upstream reply back to the
 * caller. ProxyAsync copies the allowed request headers into a ForwardHeaders collection, appends
 * the raw request URL to both the local and external base URLs, then dispatches on the HTTP method
 * to a GET, POST, PUT or DELETE sender. POST and PUT first buffer the request body in memory. Each
 * sender ends by writing the upstream status, content type and body to the response sink. Any
 * exception is logged and turned into a false return.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

public class HttpProxy
{
  private readonly IProxyContext context;
  /// <summary>
  /// Created once in the constructor; CopyHeaders adds to it on every ProxyAsync call and nothing
  /// here clears it.
  /// </summary>
  private readonly ForwardHeaders forwardHeaders;

  public HttpProxy(IProxyContext context)
  {
    this.context = context;
    forwardHeaders = new ForwardHeaders();
  }

  public async Task<bool> ProxyAsync(Gardalor.ClientServer.ServerUrls urls)
  {
    try
    {
      IncomingRequest request = context.GetRequest();
      CopyHeaders(request, forwardHeaders);
      string rawUrl = request.GetRawUrl();
      string localUrl = Gardalor.Util.UrlHelper.CombineUrl(urls.LocalUrl, rawUrl);
      string externalUrl = Gardalor.Util.UrlHelper.CombineUrl(urls.ExternalUrl, rawUrl);
      Gardalor.ClientServer.ServerUrls targetUrls = new Gardalor.ClientServer.ServerUrls(localUrl, externalUrl);
      HttpRequestMethod method;
      // The return value is ignored and the parse is case-insensitive, so "post" matches Post. An
      // unparseable string leaves method at the enum's default value, and the switch then treats
      // it like that member.
      Enum.TryParse(request.GetHttpMethod(), true, out method);
      switch (method)
      {
        case HttpRequestMethod.Get:
          await SendGetAsync(targetUrls);
          break;
        case HttpRequestMethod.Post:
          await SendPostAsync(targetUrls);
          break;
        case HttpRequestMethod.Put:
          await SendPutAsync(targetUrls);
          break;
        case HttpRequestMethod.Delete:
          await SendDeleteAsync(targetUrls);
          break;
        default:
          // The catch below also catches this, so an unsupported method ends as a logged false
          // return, not a thrown exception.
          throw new Gardalor.Rest.Exceptions.RestNotFoundException();
      }
    }
    catch (Exception ex)
    {
      LoggerFactory.GetLogger("HttpProxySender").LogException(ex, "Ошибка проксирования HTTP запроса.");
      return false;
    }
    return true;
  }

  private async Task SendGetAsync(Gardalor.ClientServer.ServerUrls urls)
  {
    HttpResponseMessage response = await HttpClientHelper.GetAsync(forwardHeaders, urls);
    await WriteResponseAsync(response);
  }

  private async Task SendPostAsync(Gardalor.ClientServer.ServerUrls urls)
  {
    var content = await ReadRequestContentAsync();
    HttpResponseMessage response = await HttpClientHelper.PostAsync(forwardHeaders, urls, content);
    await WriteResponseAsync(response);
  }

  private async Task SendDeleteAsync(Gardalor.ClientServer.ServerUrls urls)
  {
    HttpResponseMessage response = await HttpClientHelper.DeleteAsync(forwardHeaders, urls);
    await WriteResponseAsync(response);
  }

  private async Task SendPutAsync(Gardalor.ClientServer.ServerUrls urls)
  {
    var content = await ReadRequestContentAsync();
    HttpResponseMessage response = await HttpClientHelper.PutAsync(forwardHeaders, urls, content);
    await WriteResponseAsync(response);
  }

  private async Task<HttpContent> ReadRequestContentAsync()
  {
    IncomingRequest request = context.GetRequest();
    Gardalor.Network.Http.ContentEncoding encoding = default(Gardalor.Network.Http.ContentEncoding);
    // Parsed case-insensitively, so "gzip" becomes GZip. If the header is absent, encoding keeps
    // its default value and the plain path is taken.
    string encodingHeader = request.GetHeaders()[HeaderNames.Get(HttpRequestHeader.ContentEncoding)];
    if (encodingHeader != null)
    {
      Enum.TryParse(encodingHeader, true, out encoding);
    }
    HttpContent content;
    if (encoding == Gardalor.Network.Http.ContentEncoding.GZip)
    {
      // GZip bodies are forwarded as the raw compressed bytes, with the Content-Encoding header
      // set again on the new content.
      content = await CreateEncodedContentAsync(request);
    }
    else
    {
      content = await CreateContentAsync(request);
    }
    string contentType = request.GetContentType();
    string headerName = HeaderNames.Get(HttpRequestHeader.ContentType);
    // IsForwardableHeader drops Content-Type from the forwarded headers, so it is put back here on
    // the body content itself.
    content.Headers.Add(headerName, contentType);
    return content;
  }

  private static async Task<HttpContent> CreateContentAsync(IncomingRequest request)
  {
    // The whole body is read into memory. ToArray copies the bytes, so disposing the buffer does
    // not affect the returned content.
    using (MemoryStream buffer = new MemoryStream())
    {
      await request.GetInputStream().CopyToAsync(buffer);
      HttpContent content = new System.Net.Http.ByteArrayContent(buffer.ToArray());
      return content;
    }
  }

  private static async Task<HttpContent> CreateEncodedContentAsync(IncomingRequest request)
  {
    HttpContent content = await CreateContentAsync(request);
    string headerName = HeaderNames.Get(HttpRequestHeader.ContentEncoding);
    string headerValue = ContentEncodingNames.ToHeaderValue(Gardalor.Network.Http.ContentEncoding.GZip);
    content.Headers.Add(headerName, headerValue);
    return content;
  }

  private async Task WriteResponseAsync(HttpResponseMessage message)
  {
    IncomingRequest request = context.GetRequest();
    IResponseSink response = context.GetResponse();
    // This runs after any POST or PUT body has already been buffered. Closing the stream any
    // earlier would leave ReadRequestContentAsync nothing to read.
    request.GetInputStream().Close();
    byte[] body = await message.Content.ReadAsByteArrayAsync();
    MediaTypeHeaderValue contentType = message.Content.Headers.ContentType;
    if (contentType != null)
    {
      response.SetContentType(contentType.MediaType);
    }
    response.SetStatusCode((int)message.StatusCode);
    // UTF-8 is always passed here, whatever charset the upstream Content-Type declared.
    response.SetContentEncoding(System.Text.Encoding.UTF8);
    // The length comes from the fully buffered upstream body, so it matches the bytes written on
    // the next line.
    response.SetContentLength(body.Length);
    await response.GetOutputStream().WriteAsync(body, 0, body.Length);
  }

  private static void CopyHeaders(IncomingRequest request, ForwardHeaders headers)
  {
    foreach (string name in request.GetHeaders().AllKeys.Where(IsForwardableHeader))
    {
      string value = request.GetHeaders()[name];
      // Null or empty values are skipped, so such headers are never forwarded.
      if (!string.IsNullOrEmpty(value))
      {
        headers.GetHeaders().Add(name, value);
      }
    }
  }

  /// <summary>
  /// Returns false for the twelve headers listed below and true for all others. The comparison uses
  /// ==, which is ordinal and case-sensitive, so a name that differs only in casing from the
  /// HeaderNames value is forwarded.
  /// </summary>
  private static bool IsForwardableHeader(string name)
  {
    if (name == HeaderNames.Get(HttpRequestHeader.Accept))
    {
      return false;
    }
    if (name == HeaderNames.Get(HttpRequestHeader.Connection))
    {
      return false;
    }
    if (name == HeaderNames.Get(HttpRequestHeader.ContentLength))
    {
      return false;
    }
    if (name == HeaderNames.Get(HttpRequestHeader.ContentType))
    {
      return false;
    }
    if (name == HeaderNames.Get(HttpRequestHeader.Date))
    {
      return false;
    }
    if (name == HeaderNames.Get(HttpRequestHeader.Expect))
    {
      return false;
    }
    if (name == HeaderNames.Get(HttpRequestHeader.Host))
    {
      return false;
    }
    if (name == HeaderNames.Get(HttpRequestHeader.IfModifiedSince))
    {
      return false;
    }
    if (name == HeaderNames.Get(HttpRequestHeader.Range))
    {
      return false;
    }
    if (name == HeaderNames.Get(HttpRequestHeader.Referer))
    {
      return false;
    }
    if (name == HeaderNames.Get(HttpRequestHeader.TransferEncoding))
    {
      return false;
    }
    if (name == HeaderNames.Get(HttpRequestHeader.UserAgent))
    {
      return false;
    }
    return true;
  }
}
