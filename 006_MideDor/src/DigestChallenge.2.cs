/*
 * Holds one Digest authentication challenge: realm and nonce come from quoted header fields, and
 * the caller's credentials are stored as given.
 */
using System;

public class DigestChallenge
{
    public string Realm;
    public string Nonce;
    public string UserName;
    public string Password;
    public string Qop;
    public string Cnonce;
    public string Response;

    public DigestChallenge(string header, string userName, string password)
    {
        Realm = ConfigParser.ExtractValue(header, "realm=", new char[] { '"' }, new char[] { '"' });
        Nonce = ConfigParser.ExtractValue(header, "nonce=", new char[] { '"' }, new char[] { '"' });
        // Qop stays null when the header has no "qop" text, and otherwise ends at a quote or a
        // comma.
        if (header.Contains("qop"))
        {
            Qop = ConfigParser.ExtractValue(header, "qop=", new char[] { '"' }, new char[] { '"', ',' });
        }
        UserName = userName;
        Password = password;
    }
}
