using System;
using System.IO;
using System.Net;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// A proxy server's connection to the server it passes a request on to: the request is POSTed to the root of its
	/// server's address (as ServerExecutor sends it) when the connection is made; the answer's body is then fetched
	/// piece by piece, as the bytes the other server wrote, to be sent on unchanged. An exception the other server
	/// answered with (status 500) is thrown when the connection is made.
	/// </summary>
	public class ProxyServerConnection : IDisposable
	{
		private const int FetchSize = 64 * 1024;

		private HttpWebResponse _response;
		private Stream _stream;

		public ProxyServerConnection(ServerRequest request)
		{
			var webRequest = (HttpWebRequest)WebRequest.Create(request.ServerUrl.TrimEnd('/') + "/");
			webRequest.Method = "POST";
			webRequest.ContentType = "application/octet-stream";
			webRequest.Timeout = request.TimeoutMs;
			var body = BinarySerializer.Serialize(request);
			using (var stream = webRequest.GetRequestStream())
				stream.Write(body, 0, body.Length);
			try
			{
				_response = (HttpWebResponse)webRequest.GetResponse();
			}
			catch (WebException ex) when (ex.Response is HttpWebResponse
				&& ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.InternalServerError)
			{
				using (var response = (HttpWebResponse)ex.Response)
				using (var bytes = new MemoryStream())
				{
					response.GetResponseStream().CopyTo(bytes);
					bytes.Position = 0;
					var serverError = bytes.Length == 0 ? null : BinarySerializer.DeserializeSafe(bytes) as Exception;
					if (serverError != null)
						throw serverError;
				}
				throw;
			}
			_stream = _response.GetResponseStream();
		}

		/// <summary>The next bytes of the answer; null when it has all been fetched.</summary>
		public byte[] FetchRequestData()
		{
			var buffer = new byte[FetchSize];
			var read = _stream.Read(buffer, 0, buffer.Length);
			if (read <= 0)
				return null;
			Array.Resize(ref buffer, read);
			return buffer;
		}

		public void Dispose()
		{
			if (_stream != null)
			{
				_stream.Dispose();
				_stream = null;
			}
			if (_response != null)
			{
				_response.Close();
				_response = null;
			}
		}
	}
}
