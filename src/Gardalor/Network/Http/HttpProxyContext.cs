using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>A raw request with its answer, as a proxy passes them on (HttpProxy): RequestProcessorBase's Context.</summary>
public interface IProxyContext
{
    IncomingRequest GetRequest();

    IResponseSink GetResponse();
}

/// <summary>The request a proxy passes on.</summary>
public interface IncomingRequest
{
    NameValueCollection GetHeaders();

    string GetRawUrl();

    string GetHttpMethod();

    string GetContentType();

    Stream GetInputStream();
}

/// <summary>The answer a proxy writes back.</summary>
public interface IResponseSink
{
    void SetContentType(string contentType);

    void SetStatusCode(int statusCode);

    void SetContentEncoding(Encoding encoding);

    void SetContentLength(long length);

    Stream GetOutputStream();
}

/// <summary>The standard names of request headers ("ContentEncoding" is "Content-Encoding").</summary>
public static class HeaderNames
{
    public static string Get(HttpRequestHeader header)
    {
        return Regex.Replace(header.ToString(), "(?<=[a-z])(?=[A-Z])", "-");
    }
}

namespace Gardalor.Network.Http
{
    /// <summary>How a request's body is encoded (its Content-Encoding).</summary>
    public enum ContentEncoding
    {
        Identity,
        GZip,
    }
}

/// <summary>The Content-Encoding header's value of an encoding.</summary>
public static class ContentEncodingNames
{
    public static string ToHeaderValue(Gardalor.Network.Http.ContentEncoding encoding)
    {
        return encoding.ToString().ToLowerInvariant();
    }
}
