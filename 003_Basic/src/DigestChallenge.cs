/*
 * Parses an HTTP Digest authentication challenge into public fields and creates a random client
 * nonce. The parsing constructor reads realm and nonce as quoted values, and reads qop and
 * algorithm only when those words appear. When qop is auth-int or the algorithm is not MD5, it
 * only logs an error and builds the object anyway. The opaque value is found by a separate regex
 * and exposed read-only. The parameterless constructor leaves the fields at their defaults and
 * Opaque as an empty string.
 */
using System;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

/// <summary>Параметры дайджест-аутентификации протокола HTTP</summary>
[Obsolete("Устарело от 28.08.2018. Использовать \"AuthentificatorFactory\"")]
public class DigestChallenge
{
    public string Realm;
    public string Nonce;
    public string UserName;
    public string Qop;
    public string ClientNonce;
    public int NonceCount;

    private readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();
    private readonly string _opaque = string.Empty;

    public DigestChallenge()
    {
    }

    /// <summary>Разобрать заголовок аутентификации</summary>
    /// <param name="authHeader">Параметры аутентификации протокола HTTP</param>
    /// <param name="userName">Логин пользователя</param>
    public DigestChallenge(string authHeader, string userName)
    {
        Realm = TextParser.ExtractBetweenChars(authHeader, "realm=", new char[] { '"' }, new char[] { '"' });
        Nonce = TextParser.ExtractBetweenChars(authHeader, "nonce=", new char[] { '"' }, new char[] { '"' });
        // Contains is a case-sensitive substring test over the whole header, so Qop stays null
        // unless the lowercase text "qop" occurs somewhere in it.
        if (authHeader.Contains("qop"))
        {
            Qop = TextParser.ExtractBetweenChars(authHeader, "qop=", new char[] { '"' }, new char[] { ',', '"' });
            if (Qop.ToLowerInvariant() == "auth-int")
            {
                LogFacade.LogErrorMessage("Didest authentication with qop auth-int is not supported.");
            }
        }
        if (authHeader.Contains("algorithm")
            && !StringMatcher.EqualsIgnoreCase(TextParser.ExtractBetweenChars(authHeader, "algorithm=", new char[] { '"' }, new char[] { ',', '"' }), "md5"))
        {
            LogFacade.LogErrorMessage("Digest authentication is supported only for MD5 algorithm.");
        }
        Match opaqueMatch = OpaqueRegex.Match(authHeader);
        if (opaqueMatch.Success)
        {
            // Without a match, _opaque keeps its empty-string initializer rather than becoming
            // null.
            _opaque = opaqueMatch.Groups["opaque"].Value;
        }
        UserName = userName;
        byte[] first = new byte[16];
        byte[] second = new byte[16];
        byte[] third = new byte[16];
        _random.GetBytes(first);
        _random.GetBytes(second);
        _random.GetBytes(third);
        // Only the first four bytes of each buffer feed ToInt32, and "x2" sets a minimum of two
        // hex digits, so each part is 2 to 8 characters. For example, bytes 01 00 00 00 give 1 and
        // the part "01".
        ClientNonce = BitConverter.ToInt32(first, 0).ToString("x2")
                    + BitConverter.ToInt32(second, 0).ToString("x2")
                    + BitConverter.ToInt32(third, 0).ToString("x2");
    }

    public string Opaque
    {
        get { return _opaque; }
    }

    /// <summary>
    /// The capture needs at least one character and stops before the next quote, so opaque="" does
    /// not match.
    /// </summary>
    private static readonly Regex OpaqueRegex = new Regex("opaque=\"(?<opaque>[^\"]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
}
