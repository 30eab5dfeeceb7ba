/*
 * Sends GET requests relative to one base endpoint with a session header and returns the body text
 * once the body's status code and the HTTP status have both passed.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

public class RestClient : IAsyncRequestClient
{
    readonly HttpClient client;

    public RestClient(string endpoint, string session)
    {
        client = BiostarHttpClientFactory.CreateHttpClient();
        client.BaseAddress = new Uri(endpoint);

        // Set once as a default header, so every request from this client carries the session id.
        client.DefaultRequestHeaders.Add("bs-session-id", session);
    }

    public async Task<string> SendRequestAsync(string path)
    {
        // The path must be relative; an absolute URI string makes this constructor throw.
        var uri = new Uri(path, UriKind.Relative);
        HttpResponseMessage response = await client.GetAsync(uri);
        string message = string.Empty;

        try
        {
            var content = response.Content;
            message = await content.ReadAsStringAsync();
            // The body is checked before the HTTP status, so a BioStar error code in the body
            // raises its own exception even on a failing status.
            ResponseChecker.ValidateResponse(message);
            response.EnsureSuccessStatusCode();
        }
        catch (HttpRequestException e)
        {
            // Wraps the failure together with the request URL and whatever body text was read.
            throw new HttpApiException("Biostar. RestClient. Error performing Get request", e, response.RequestMessage.RequestUri.ToString(), message);
        }

        return message;

    }
}
