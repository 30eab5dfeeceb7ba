using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;

/// <summary>
/// The credentials of one REST call of the smart assistant to a video server (<see cref="RequestAuthorizer"/>).
/// </summary>
internal class AuthContext
{
    public AuthenticationHeaderValue Authorization { get; set; }

    public Task<HttpResponseMessage> GetAsync(string url)
    {
        return RequestAuthorizer.GetAsync(this, new ServerUrls(url));
    }
}

/// <summary>
/// Sends the smart assistant's REST calls to a video server with the asking user's credentials (HTTP Basic: login and
/// the password as the user's credentials hold it), to its local address first and, when that cannot be reached, to
/// its external one.
/// </summary>
internal static class RequestAuthorizer
{
    private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

    public static void Authorize(AuthContext context, AuthInfo authInfo)
    {
        var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(authInfo.UserName + ":" + authInfo.Password));
        context.Authorization = new AuthenticationHeaderValue("Basic", credentials);
    }

    public static Task<HttpResponseMessage> GetAsync(AuthContext context, ServerUrls urls)
    {
        return SendAsync(context, urls, HttpMethod.Get, null);
    }

    public static Task<HttpResponseMessage> PostAsync(AuthContext context, ServerUrls urls, HttpContent content)
    {
        return SendAsync(context, urls, HttpMethod.Post, content);
    }

    public static Task<HttpResponseMessage> PutAsync(AuthContext context, ServerUrls urls, HttpContent content)
    {
        return SendAsync(context, urls, HttpMethod.Put, content);
    }

    public static Task<HttpResponseMessage> DeleteAsync(AuthContext context, ServerUrls urls)
    {
        return SendAsync(context, urls, HttpMethod.Delete, null);
    }

    private static async Task<HttpResponseMessage> SendAsync(AuthContext context, ServerUrls urls, HttpMethod method, HttpContent content)
    {
        try
        {
            return await Client.SendAsync(CreateRequest(context, urls.LocalUrl, method, content));
        }
        catch (HttpRequestException) when (!string.IsNullOrEmpty(urls.ExternalUrl) && urls.ExternalUrl != urls.LocalUrl)
        {
            return await Client.SendAsync(CreateRequest(context, urls.ExternalUrl, method, content));
        }
    }

    private static HttpRequestMessage CreateRequest(AuthContext context, string url, HttpMethod method, HttpContent content)
    {
        var request = new HttpRequestMessage(method, url) { Content = content };
        request.Headers.Authorization = context.Authorization;
        return request;
    }
}

/// <summary>
/// The password of a directory user as the smart assistant sends it: Base64 of its UTF-8 text.
/// </summary>
internal static class PasswordHelper
{
    public static string DecryptPassword(string password)
    {
        return Encoding.UTF8.GetString(Convert.FromBase64String(password));
    }
}
