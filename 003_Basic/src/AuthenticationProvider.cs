/// <summary>
/// What HttpAuthenticator hands back for a camera's WWW-Authenticate challenge: a Basic or a Digest authenticator.
/// </summary>
public abstract class AuthenticationProvider
{
}
