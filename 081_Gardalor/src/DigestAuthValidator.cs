/*
 * Verifies an HTTP Digest Authorization header by recomputing the expected response from the
 * stored password hash and comparing it with the client's. Header fields are pulled out with
 * lookbehind regexes. The response is rebuilt with a fixed login and realm, method POST and qop
 * auth. A mismatch or a non-Digest scheme throws OnvifServerUnauthorizedException flagged as HTTP.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using Gardalor.ClientServer.Onvif.WcfCustomization.Faults;
using MD5Helper = Gardalor.MD5Helper;

/// <summary>
/// RFC2617 реализация для http-digest.
/// </summary>
/// <remarks>
/// Данная реализация базируется на данном источнике: https://www.codeproject.com/Articles/23030/An-Implementation-of-HTTP-DIGEST-Authentication
/// Полезный questionean: https://stackoverflow.com/questions/2910946/understanding-http-digest-authentication
/// Так же поговорочка:
/// According to RFC 2617, if the server wants to do auth just on the request, then qop along with cnonceandnc
/// shouldn't be included in the header
/// </remarks>
[SuppressMessage("Microsoft.Security", "CA5351:DoNotUseBrokenCryptographicAlgorithms")]
class DigestAuthValidator
{
    /// <summary>
    /// The \W before nonce stops this from matching inside cnonce="...", because the c in front of
    /// it is a word character.
    /// </summary>
    private static readonly Regex NonceRegex = new Regex("(?<=\\Wnonce=\")[^\"]+");
    /// <summary>
    /// nc is unquoted, so its value runs up to the next comma.
    /// </summary>
    private static readonly Regex NonceCountRegex = new Regex("(?<=nc=)[^,]+");
    private static readonly Regex CNonceRegex = new Regex("(?<=cnonce=\")[^\"]+");
    private static readonly Regex UrlRegex = new Regex("(?<=uri=\")[^\"]+");
    private static readonly Regex ResponseRegex = new Regex("(?<=response=\")[^\"]+");
    private readonly string _passwordHash;

    public DigestAuthValidator(string passwordHash) => _passwordHash = passwordHash;

    public void ValidateDigestAuthorization(string authHeader) {
        // The prefix check is case-sensitive, so a lower-case "digest" scheme is rejected.
        if (!authHeader.StartsWith("Digest")) {
            throw new OnvifServerUnauthorizedException($"Unsupported auth scheme - {authHeader}", isHttpAuth: true);
        }

        // A field absent from the header gives an empty Match.Value, which goes into the hash as
        // an empty string rather than raising an error.
        string nonce = NonceRegex.Match(authHeader).Value;
        string nonceCount = NonceCountRegex.Match(authHeader).Value;
        string cnonce = CNonceRegex.Match(authHeader).Value;
        string url = UrlRegex.Match(authHeader).Value;
        string clientResponse = ResponseRegex.Match(authHeader).Value;

        var testResponse = ComputeResponse(
            nonce,
            nonceCount,
            cnonce,
            "auth",
            "POST",
            url,
            "onvif",
            "Macroscop",
            _passwordHash);

        // The comparison ignores case, so a response that differs only in letter case still
        // matches.
        if (!testResponse.Equals(clientResponse, StringComparison.OrdinalIgnoreCase)) {
            throw new OnvifServerUnauthorizedException("Http auth failed", isHttpAuth: true);
        }
    }

    [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
    private static string ComputeResponse(string nonce,
                                          string nonceCount,
                                          string cnonce,
                                          string qop,
                                          string method,
                                          string url,
                                          string login,
                                          string realm,
                                          string password) {
        // The result is MD5(a1:nonce:nc:cnonce:qop:a2), where a1 is MD5(login:realm:password) and
        // a2 is MD5(method:uri). The constructor's passwordHash is used as the password string.
        string a1 = MD5Helper.MD5Hash($"{login}:{realm}:{password}").ToLower();
        string a2 = MD5Helper.MD5Hash($"{method}:{url}").ToLower();
        string clientResponse = $"{a1}:{nonce}:{nonceCount}:{cnonce}:{qop}:{a2}";

        string testResponse = MD5Helper.MD5Hash(clientResponse).ToLower();

        return testResponse;
    }
}
