/*
 * Picks an authentication provider from a server's authenticate header value, using one credential
 * and request URI fixed at construction. A Digest challenge is parsed into a DigestChallenge2 and
 * handed to DigestAuthenticator; a Basic challenge gets a BasicAuthenticationDataProvider. Any
 * other scheme, and any Digest challenge whose qop cannot be reduced to "auth", ends in an
 * UnsupportedException.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Basic.Exceptions;

public class HttpAuthenticator
{
    private NetworkCredential _credential;
    private string _requestUri;

    public NetworkCredential Credentials
    {
        get => _credential;
        private set => _credential = value;
    }

    public string RequestUri
    {
        get => _requestUri;
        private set => _requestUri = value;
    }

    public HttpAuthenticator(NetworkCredential credential, string requestUri)
    {
        RequestUri = requestUri;
        Credentials = credential;
    }

    public AuthenticationProvider CreateAuthenticator(string authenticateFieldValue)
    {
        if (authenticateFieldValue == null)
        {
            throw new ArgumentNullException("authenticateFieldValue");
        }
        // Digest is tested first and the match is a case-sensitive substring test, so a header
        // listing both schemes gets Digest.
        if (authenticateFieldValue.Contains("Digest"))
        {
            var authenticationData = ParseDigestChallenge(authenticateFieldValue);
            // This also rejects a challenge with no qop, because the parser then leaves qop as an
            // empty string.
            if (!StringMatcher.EqualsIgnoreCase(authenticationData.Qop, "auth"))
            {
                throw new UnsupportedException(string.Format("Qop value is unsupported. Qop: {0}", authenticationData.Qop));
            }
            return new DigestAuthenticator(Credentials, authenticationData, RequestUri);
        }
        if (authenticateFieldValue.Contains("Basic"))
        {
            return new BasicAuthenticationDataProvider(Credentials); 
        }
        throw new UnsupportedException(string.Format("Unknown authentication type: {0}", authenticateFieldValue));
    }

    internal static DigestChallenge2 ParseDigestChallenge(string authenticationChallenge)
    {
        // Each regex match fills only one named group. When a parameter appears twice, the later
        // match overwrites the earlier one.
        MatchCollection matchCollection = RegularExpression.Matches(authenticationChallenge);
        string nonce = string.Empty;
        string realm = string.Empty;
        string qop = string.Empty;
        for (int i = 0; i < matchCollection.Count; i++)
        {
            GroupCollection groups = matchCollection[i].Groups;
            Group nonceGroup = groups["nonce"];
            Group realmGroup = groups["realm"];
            Group qopGroup = groups["qop"];
            if (qopGroup.Success)
            {
                qop = qopGroup.Value;
            }
            if (nonceGroup.Success)
            {
                nonce = nonceGroup.Value;
            }
            if (realmGroup.Success)
            {
                realm = realmGroup.Value;
            }
        }
        // A qop list that offers "auth" among its options is reduced to "auth".
        foreach (string option in qop.Split(','))
        {
            if (StringMatcher.EqualsIgnoreCase(option.Trim(), "auth"))
            {
                qop = "auth";
                break;
            }
        }
        // An empty quoted value such as realm="" never matches the pattern, so it also reaches
        // this exception.
        if (string.IsNullOrEmpty(nonce) || string.IsNullOrEmpty(realm))
        {
            throw new ParsingException("Failed to parse digest authentication parameters.");
        }
        return new DigestChallenge2(nonce, realm, qop);
    }

    /// <summary>
    /// Values must be double-quoted and contain no quote character. Parameter names match in any
    /// case.
    /// </summary>
    private static readonly Regex RegularExpression =
        new Regex(@"realm=""(?<realm>[^""]+)""|nonce=""(?<nonce>[^""]+)""|qop=""(?<qop>[^""]+)""",
            RegexOptions.IgnoreCase);
}
