using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor.ClientServer;

/// <summary>
/// Answers raw requests for the gateway: a status with a text, or the gateway's own answer to the request passed on.
/// </summary>
public static class HttpProxyHelper
{
	private const int BufferSize = 500;

	// Headers the request and the answer carry for their own connection; the passed-on request and answer get their own.
	private static readonly string[] ConnectionHeaders =
	{
		"Host", "Connection", "Keep-Alive", "Proxy-Connection", "Transfer-Encoding", "Content-Length", "Expect", "Upgrade"
	};

	public static void SendStatus(ProcessorHttpResponse response, HttpStatusCode statusCode, string text)
	{
		var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
		response.SetStatusCode((int)statusCode);
		response.SetContentType("text/plain; charset=utf-8");
		response.SetContentLength64(bytes.Length);
		response.GetOutputStream().Write(bytes, 0, bytes.Length);
	}

	/// <summary>
	/// Passes the request (its method, address after the host, headers and body) on to the gateway's address and
	/// writes the gateway's answer back. A gateway that cannot be reached throws WebException; cancelling aborts
	/// the request.
	/// </summary>
	public static void ProxyRequest(ProcessorHttpContext context, PlatformServices platformServices, string gatewayAddress,
		int timeoutMs, CancellationToken cancellationToken)
	{
		ProxyRequestTo(context, gatewayAddress.TrimEnd('/') + context.GetRequest().GetRawUrl(), timeoutMs, cancellationToken);
	}

	/// <summary>Passes the request on to the given address (the whole URL) and writes the answer back.</summary>
	public static void ProxyRequestTo(ProcessorHttpContext context, string url, int timeoutMs, CancellationToken cancellationToken)
	{
		var incoming = context.GetRequest();
		var outgoing = context.GetResponse();
		var request = (HttpWebRequest)WebRequest.Create(new Uri(url));
		request.Method = incoming.GetHttpMethod();
		request.Timeout = timeoutMs;
		request.ReadWriteTimeout = timeoutMs;
		request.KeepAlive = false;
		request.Proxy = null;
		request.AllowAutoRedirect = false;
		CopyRequestHeaders(incoming.GetHeaders(), request);

		using (cancellationToken.Register(request.Abort))
		{
			var method = request.Method.ToUpperInvariant();
			if (method != "GET" && method != "HEAD")
			{
				long length;
				if (long.TryParse(incoming.GetHeaders()["Content-Length"], out length))
					request.ContentLength = length;
				else
					request.SendChunked = true;
				using (var body = request.GetRequestStream())
					Copy(incoming.GetInputStream(), body);
			}

			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException ex) when (ex.Response is HttpWebResponse)
			{
				// The gateway answered with an error status: the client gets that answer.
				response = (HttpWebResponse)ex.Response;
			}

			using (response)
			{
				outgoing.SetStatusCode((int)response.StatusCode);
				foreach (var name in response.Headers.AllKeys.Where(n => !IsConnectionHeader(n)))
				{
					if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase))
						outgoing.SetContentType(response.ContentType);
					else
						outgoing.AddHeader(name, response.Headers[name]);
				}
				if (response.ContentLength >= 0)
					outgoing.SetContentLength64(response.ContentLength);
				else
					outgoing.SetSendChunked(true);
				using (var body = response.GetResponseStream())
					if (body != null)
						Copy(body, outgoing.GetOutputStream());
			}
		}
	}

	private static void CopyRequestHeaders(System.Collections.Specialized.NameValueCollection headers, HttpWebRequest request)
	{
		foreach (var name in headers.AllKeys.Where(n => n != null && !IsConnectionHeader(n)))
		{
			var value = headers[name];
			switch (name.ToLowerInvariant())
			{
				case "accept":
					request.Accept = value;
					break;
				case "content-type":
					request.ContentType = value;
					break;
				case "user-agent":
					request.UserAgent = value;
					break;
				case "referer":
					request.Referer = value;
					break;
				case "if-modified-since":
					DateTime since;
					if (DateTime.TryParse(value, System.Globalization.CultureInfo.InvariantCulture,
						System.Globalization.DateTimeStyles.AdjustToUniversal, out since))
						request.IfModifiedSince = since;
					break;
				case "range":
					AddRange(value, request);
					break;
				case "date":
					// The passed-on request is dated when it is sent.
					break;
				default:
					request.Headers[name] = value;
					break;
			}
		}
	}

	// One byte range ("bytes=from-to" or "bytes=from-"), as clients ask for a part of a video file.
	private static void AddRange(string value, HttpWebRequest request)
	{
		const string unit = "bytes=";
		if (value == null || !value.StartsWith(unit, StringComparison.OrdinalIgnoreCase) || value.Contains(","))
			return;
		var bounds = value.Substring(unit.Length).Split('-');
		long from, to;
		if (bounds.Length != 2 || !long.TryParse(bounds[0], out from))
			return;
		if (bounds[1].Length == 0)
			request.AddRange(from);
		else if (long.TryParse(bounds[1], out to))
			request.AddRange(from, to);
	}

	private static bool IsConnectionHeader(string name)
	{
		return ConnectionHeaders.Any(h => string.Equals(h, name, StringComparison.OrdinalIgnoreCase));
	}

	private static void Copy(Stream from, Stream to)
	{
		var buffer = new byte[BufferSize];
		int count;
		while ((count = from.Read(buffer, 0, buffer.Length)) > 0)
			to.Write(buffer, 0, count);
	}
}
