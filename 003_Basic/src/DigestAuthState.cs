/*
 * Holds the values read from an authentication challenge header. The constructor pulls realm,
 * nonce and, when present, qop out of the header with ResponseParser.ExtractValue, stores the
 * request method and URI, and builds a random client nonce, leaving NonceCount at zero.
 */
using System;
using System.Security.Cryptography;

public class DigestAuthState
{
    public string Realm;
    public string Nonce;
    public string Method;
    public string Uri;
    public string Qop;
    public string ClientNonce;
    public int NonceCount;

    private readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();

    public DigestAuthState()
    {
    }

    public DigestAuthState(string header, string method, string uri)
    {
        Realm = ResponseParser.ExtractValue(header, "realm=",
            new[] { '"' }, new[] { '"' });
        Nonce = ResponseParser.ExtractValue(header, "nonce=",
            new[] { '"' }, new[] { '"' });
        // This is a case-sensitive substring test on the whole header, so qop is parsed whenever
        // that text appears anywhere in it.
        if (header.Contains("qop"))
        {
            Qop = ResponseParser.ExtractValue(header, "qop=",
                new[] { '"' }, new[] { ',', '"' });
        }

        Method = method;
        Uri = uri;
        var m = new byte[16];
        var g = new byte[16];
        var k = new byte[16];
        _random.GetBytes(m);
        _random.GetBytes(g);
        _random.GetBytes(k);
        // Only the first four bytes of each 16-byte buffer are used, read as an Int32 and written
        // as lowercase hex with at least two digits, so the nonce's length varies with the values
        // drawn.
        ClientNonce = BitConverter.ToInt32(m, 0).ToString("x2") +
                      BitConverter.ToInt32(g, 0).ToString("x2") +
                      BitConverter.ToInt32(k, 0).ToString("x2");
    }
}
