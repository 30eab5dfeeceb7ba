/*
 * Validates a WS-Security UsernameToken serialized as XML. The login must be the fixed name, and
 * the password must equal Base64(SHA1(nonce bytes + Created text + password hash)). Each failure
 * throws OnvifServerUnauthorizedException flagged as non-HTTP, so the reply is a 400 fault without
 * a Digest challenge.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Gardalor.ClientServer.Onvif.WcfCustomization.Faults;

/// <summary>
/// Сетевой протокол соответствующий UsernameToken-Passwodrd.
/// </summary>
/// <para>
/// Реализация основанна на https://www.codeproject.com/Articles/2850/Obtaining-UsernameToken-and-PasswordDigest-Generat и
/// https://code.google.com/p/sofia-sip/source/browse/libs/soup/soup-auth.c#922 да и в целом на собственном анализе
/// пакетов
/// </para>
class UsernameTokenValidator
{
    /// <summary>
    /// UTF-8 bytes of the password hash, appended last to every digest input.
    /// </summary>
    private readonly byte[] _securityTail;

    public UsernameTokenValidator(string passwordHash)
    {
        _securityTail = Encoding.UTF8.GetBytes(passwordHash);
    }

    [SuppressMessage("ReSharper", "LoopCanBeConvertedToQuery")]
    public void ValidateUsernameToken(string header) {
        var root = XDocument.Parse(header);
        // Fields are looked up by local name among all descendants, so namespace prefixes don't
        // matter, and with duplicates the first match wins.
        List<XElement> elements = root.Descendants().ToList();

        string username = ExtractField(elements, "Username");
        // Ordinal, case-sensitive comparison with the fixed login.
        if (username != "onvif") {
            throw new OnvifServerUnauthorizedException($"Incorrect login - {username}", isHttpAuth: false);
        }

        string password = ExtractField(elements, "Password");

        string nonce = ExtractField(elements, "Nonce");
        string created = ExtractField(elements, "Created");

        if (!CompareWsSecHash(nonce, created, password)) {
            throw new OnvifServerUnauthorizedException("Incorrect password", isHttpAuth: false);
        }
    }

    private static string ExtractField(IEnumerable<XElement> elements, string name) {
        string field = elements.FirstOrDefault(e => e.Name.LocalName == name)?.Value;
        if (field == null) {
            throw new OnvifServerUnauthorizedException($"Missing WS-Security header element - {name}", isHttpAuth: false);
        }

        return field;
    }

    private bool CompareWsSecHash(string nonce, string created, string password) {
        byte[] byteNonce;
        try {
            // A nonce that isn't valid Base64 is reported as an auth failure. Otherwise the
            // FormatException would become a generic action-failed fault.
            byteNonce = Convert.FromBase64String(nonce);
        } catch (FormatException) {
            throw new OnvifServerUnauthorizedException("Incorrect nonce", isHttpAuth: false);
        }
        byte[] byteCreated = Encoding.UTF8.GetBytes(created);

        string testPasswordHash = ComputeWssPasswordDigest(byteNonce, byteCreated);

        return testPasswordHash.Equals(password, StringComparison.OrdinalIgnoreCase);
    }

    private string ComputeWssPasswordDigest(byte[] nonce, byte[] created) {
        // For example, a 16-byte nonce, a 20-byte Created string and a 32-byte tail give a 68-byte
        // buffer, filled at offsets 0, 16 and 36.
        var src = new byte[nonce.Length + created.Length + _securityTail.Length];
        int position = 0;
        Buffer.BlockCopy(nonce, 0, src, position, nonce.Length);
        position += nonce.Length;
        Buffer.BlockCopy(created, 0, src, position, created.Length);
        position += created.Length;
        Buffer.BlockCopy(_securityTail, 0, src, position, _securityTail.Length);

        using (var hash = new SHA1Managed()) {
            return Convert.ToBase64String(hash.ComputeHash(src));
        }
    }
}
