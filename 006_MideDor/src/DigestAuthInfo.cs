/*
 * Holds what is needed from a digest authentication challenge: realm and nonce read from quoted
 * values in the challenge text, an optional qop, and the request method and URI given by the
 * caller.
 */
using System;
using System.Linq;

public class DigestAuthInfo
{
    public string Realm;
    public string Nonce;

    public string Method;
    public string Uri;

    public string Qop;

    public string HashedResponse;
    public string AuthorizationHeader;

    public DigestAuthInfo(string challenge, string method, string uri)
    {
        Realm = ConfigParser.ExtractValue(challenge, "realm=", new[] { '"' }, new[] { '"' });
        Nonce = ConfigParser.ExtractValue(challenge, "nonce=", new[] { '"' }, new[] { '"' });

        if (challenge.Contains("qop"))
        {
            // Unlike realm and nonce, a comma is also an end delimiter here, so only the text
            // before the first comma is taken.
            Qop = ConfigParser.ExtractValue(challenge, "qop=", new[] { '"' }, new[] { ',', '"' });
        }
        Method = method;
        Uri = uri;
    }
}
