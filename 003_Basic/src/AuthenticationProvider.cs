/// <summary>
/// What HttpAuthenticator hands back for a camera's WWW-Authenticate challenge: a Basic or a Digest authenticator.
/// </summary>
public abstract class AuthenticationProvider
{
    /// <summary>
    /// The Authorization header's value for a request of the given method (the VeldeDor sound output's name, its
    /// DigestSession being this): the Digest answer to the challenge, or the Basic token of the credentials.
    /// </summary>
    public string BuildAuthorizationHeader(string method)
    {
        var digest = this as DigestAuthenticator;
        if (digest != null)
            return digest.Authenticate(method);
        return ((BasicAuthenticationDataProvider)this).GetAuthorizationHeader(null);
    }
}
