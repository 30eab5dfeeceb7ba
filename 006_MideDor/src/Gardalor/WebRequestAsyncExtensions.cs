using System;
using System.Net;

/// <summary>
/// The asynchronous CGI request as 006 DeviceInfoProvider names it: request.AsyncGetReadableStream(command, callback,
/// state) and result.ReadResponseAsUtf8String() are 003's AsyncHttpStreamReader.BeginRequest/EndRequest (the same
/// arguments; the reply read as text, UTF-8 unless the camera names its charset).
/// </summary>
public static class WebRequestAsyncExtensions
{
    private static readonly Lazy<AsyncHttpStreamReader> Reader = new Lazy<AsyncHttpStreamReader>(() => new AsyncHttpStreamReader());

    public static IAsyncResult AsyncGetReadableStream(this WebRequest request, WebRequestData command, AsyncCallback callback, object state)
    {
        return Reader.Value.BeginRequest(request, command, callback, state);
    }

    public static string ReadResponseAsUtf8String(this IAsyncResult result)
    {
        return Reader.Value.EndRequest(result);
    }
}
