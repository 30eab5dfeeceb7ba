/*
 * Builds HTTP Basic and Digest authorization values and computes MD5 and SHA-256 digests of text;
 * it keeps no state. The Basic token is "user:password" passed through
 * BitConverterHelper.ToBase64Ascii. Both Digest builders MD5-hash the user part and the request
 * part, lowercase each result, hash them together with the nonce, and format a parameter list. The
 * qop variant also mixes in the nonce count, client nonce and qop. EncodeBasic and EncodeDigest
 * only forward to the builders under other names.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Gardalor;

/// <summary> Вспомогательные методы для HTTP-аутентификации и хеширования. </summary>
public static class AuthenticationHelper
{
    public static string ComputeBasicAuthToken(string userName, string password)
    {
        // A null name or password formats as an empty string; for example, "user" and "pass" give
        // "user:pass", which encodes to "dXNlcjpwYXNz".
        var pair = string.Format("{0}:{1}", userName, password);
        return BitConverterHelper.ToBase64Ascii(pair);
    }

    public static string ComputeBasicAuthToken(NetworkCredential credential)
    {
        // A null credential throws here, before any encoding.
        return ComputeBasicAuthToken(credential.UserName, credential.Password);
    }

    public static string ComputeMd5Hash(string text)
    {
        return MD5Helper.MD5Hash(text);
    }

    public static byte[] ComputeMd5HashBytes(string text)
    {
        return MD5Helper.MD5HashBytes(text);
    }

    public static string ComputeSha256HexString(string text)
    {
        var hash = ComputeSha256Bytes(text);
        var hex = new StringBuilder(hash.Length * 2);

        foreach (var item in hash)
        {
            // Uppercase hex with two digits per byte, so the 32-byte hash becomes 64 characters;
            // the Digest builders lowercase their hashes instead.
            hex.Append(item.ToString("X2"));
        }

        return hex.ToString();
    }

    public static byte[] ComputeSha256Bytes(string text)
    {
        // A new provider is created and disposed on every call, so calls share nothing.
        using (var sha256 = new SHA256CryptoServiceProvider())
        {
            // The text is hashed as UTF-8, while the Basic token encodes it as ASCII.
            return sha256.ComputeHash(Encoding.UTF8.GetBytes(text));
        }
    }

    /// <summary>The names the 006 drivers call these by (BasicAuthEncoder.EncodeBasic/EncodeDigest, the same arguments).</summary>
    public static string EncodeBasic(string userName, string password) { return ComputeBasicAuthToken(userName, password); }

    public static string EncodeDigest(string userName, string password, string realm, string nonce, string method, string uri, string opaque = "") { return BuildDigestAuthorization(userName, password, realm, nonce, method, uri, opaque); }

    public static string BuildDigestAuthorization(string userName, string password, string realm, string nonce, string method, string uri, string opaque = "")
    {
        // Each hash is lowercased because the next hash is taken over its text, so its case
        // changes the final response.
        var userHash = MD5Helper.MD5Hash(userName + ":" + realm + ":" + password).ToLower();
        var requestHash = MD5Helper.MD5Hash(method + ":" + uri).ToLower();
        var response = MD5Helper.MD5Hash(userHash + ":" + nonce + ":" + requestHash).ToLower();

        // The result starts at username= and carries no scheme word before it.
        var authorization = string.Format(
            "username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\", response=\"{4}\"",
            userName,
            realm,
            nonce,
            uri,
            response);

        // Opaque is appended only when it is neither null nor empty.
        if (!string.IsNullOrEmpty(opaque))
        {
            authorization += string.Format(", opaque=\"{0}\"", opaque);
        }

        return authorization;
    }

    public static string BuildDigestAuthorizationWithQop(string userName, string password, string realm, string nonce, int nonceCount, string clientNonce, string qop, string method, string uri, string opaque = "")
    {
        var userHash = MD5Helper.MD5Hash(userName + ":" + realm + ":" + password).ToLower();
        var requestHash = MD5Helper.MD5Hash(method + ":" + uri).ToLower();
        // The nonce count becomes eight lowercase hex digits: 1 gives "00000001" and 255 gives
        // "000000ff".
        var nonceCountText = nonceCount.ToString("X8").ToLower();
        var response = MD5Helper.MD5Hash(userHash + ":" + nonce + ":" + nonceCountText + ":" + clientNonce + ":" + qop + ":" + requestHash).ToLower();

        // Each part ends with a comma so the next part can be appended; only this variant states
        // algorithm=MD5, and qop is written without quotes.
        var authorization = string.Format("username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\",", userName, realm, nonce, uri);
        authorization += string.Format(" algorithm=MD5, response=\"{0}\",", response);
        authorization += string.Format(" qop={0}, nc={1}, cnonce=\"{2}\"", qop, nonceCountText, clientNonce);

        if (!string.IsNullOrEmpty(opaque))
        {
            authorization += string.Format(", opaque=\"{0}\"", opaque);
        }

        return authorization;
    }
}
