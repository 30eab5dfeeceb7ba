/*
 * Looks in a raw request for an "Authorization: Basic" header ending in CRLF and passes its value,
 * prefix included, to AuthInfoFactory.Create. It returns null when no such header is found.
 */
using System.Text.RegularExpressions;
using Gardalor;

class AuthorizationParser
{
    private readonly static Regex AuthorizationHeaderRegex=new Regex("Authorization: (?<authorizationHeader>Basic .+)"+"\r\n");

    public static AuthInfo ParseAuthorization(string request) {
        var match = AuthorizationHeaderRegex.Match(request);
        if (!match.Success) { return null; }
        return AuthInfoFactory.Create(match.Groups[@"authorizationHeader"].Value, null);
    }
}
