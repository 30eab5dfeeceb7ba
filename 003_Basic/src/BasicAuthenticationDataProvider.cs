/*
 * Builds a Basic Authorization header value from a stored credential. The challenge argument is
 * not used, so the same value results whatever the server sent.
 */
using System.Net;

public class BasicAuthenticationDataProvider : AuthenticationProvider
{
    private NetworkCredential _credential;

    public NetworkCredential Credentials
    {
        get => _credential;
        private set => _credential = value;
    }

    public BasicAuthenticationDataProvider(NetworkCredential credential)
    {
        Credentials = credential;
    }

    public string GetAuthorizationHeader(string authenticateFieldValue)
    {
        return "Basic " + AuthenticationHelper.ComputeBasicAuthToken(Credentials.UserName, Credentials.Password);
    }
}
