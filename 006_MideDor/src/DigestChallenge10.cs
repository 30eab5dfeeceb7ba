/// <summary>
/// Holds a digest authentication challenge: the quoted realm and nonce from the header, the qop
/// value only when the header mentions qop (ending at a comma or quote), and the request URI.
/// </summary>
public class DigestChallenge10
{
    public string Realm;
    public string Nonce;
    public string Uri;
    public string Qop;
    public string SpareDigestOne;
    public string SpareDigestTwo;

    public DigestChallenge10(string header, string uri)
    {
        Realm = RtspTextHelper.GetFieldValue(header, "realm=", new[] { '"' }, new[] { '"' });
        Nonce = RtspTextHelper.GetFieldValue(header, "nonce=", new[] { '"' }, new[] { '"' });
        if (header.Contains("qop"))
        {
            Qop = RtspTextHelper.GetFieldValue(header, "qop=", new[] { '"' }, new[] { ',', '"' });
        }
        Uri = uri;
    }
}
