using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

/// <summary>
/// The headers a request to a server's HTTP API is sent with (HttpClientHelper sets the caller's credentials on them),
/// and the request itself: the body posted to the url, the answer handed back as it came, whatever its status.
/// </summary>
public class ForwardHeaders
{
	private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

	/// <summary>The headers by name, to add to.</summary>
	public IDictionary<string, string> GetHeaders()
	{
		return _headers;
	}

	public void Set(string name, string value)
	{
		_headers[name] = value;
	}

	public async Task<HttpResponseMessage> CreateWithoutResultExtraction(string url, HttpContent content)
	{
		using (var client = new HttpClient())
		using (var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content })
		{
			foreach (var header in _headers)
				request.Headers.TryAddWithoutValidation(header.Key, header.Value);
			var response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead).ConfigureAwait(false);
			return response;
		}
	}
}
