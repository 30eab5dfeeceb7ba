/// <summary>
/// Immutable holder for the nonce, realm and qop values that HttpAuthenticator.ParseDigestChallenge
/// extracts from a Digest challenge.
/// </summary>
public class DigestChallenge2
{
    private readonly string _nonce;
    private readonly string _realm;
    private readonly string _qop;

    public DigestChallenge2(string nonce, string realm, string qop)
    {
        _nonce = nonce;
        _realm = realm;
        _qop = qop;
    }

    public string Nonce => _nonce;

    public string Realm => _realm;

    public string Qop => _qop;
}
