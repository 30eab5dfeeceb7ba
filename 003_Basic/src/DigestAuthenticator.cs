/*
 * Builds HTTP Digest Authorization header values from a server challenge and a credential. The
 * constructor copies realm, nonce and qop from the challenge and draws one client nonce. Each
 * Authenticate call then builds a header for the given method against the fixed request URI. When
 * qop is present, it also advances a nonce count kept per instance, so successive calls on one
 * instance send 1, 2, 3 and so on.
 */
using System;
using System.Net;

using Basic;
using Basic.Data;
using Basic.Exceptions;




public class DigestAuthenticator : AuthenticationProvider {
    private NetworkCredential credential;
    private string requestUri;
    private string realm;
    private string nonce;
    private string qop;
    private string clientNonce;
    /// <summary>
    /// Counts the headers built with qop. It starts at 0 and is raised before use, so the first
    /// header carries 1.
    /// </summary>
    private int nonceCount;
    public NetworkCredential Credential {
        get {
            return credential;
        }
        private set {
            credential = value;
        }
    }
    public string RequestUri {
        get {
            return requestUri;
        }
        private set {
            requestUri = value;
        }
    }
    public string Realm {
        get {
            return realm;
        }
        private set {
            realm = value;
        }
    }
    public string Nonce {
        get {
            return nonce;
        }
        private set {
            nonce = value;
        }
    }
    public string Qop {
        get {
            return qop;
        }
        private set {
            qop = value;
        }
    }
    public string ClientNonce {
        get {
            return clientNonce;
        }
        private set {
            clientNonce = value;
        }
    }
    public DigestAuthenticator(NetworkCredential credential, DigestChallenge2 challenge, string requestUri) {
        this.RequestUri = requestUri;
        this.Credential = credential;
        this.Qop = challenge.Qop;
        this.Nonce = challenge.Nonce;
        this.Realm = challenge.Realm;
        int randomValue = ThreadSafeRandom.GetRandom();
        // Eight hex digits, zero padded: a random value of 255 gives 000000ff. The value stays the
        // same for the life of this instance.
        this.ClientNonce = randomValue.ToString("x8");
    }
    public string Authenticate(string method) {
        if (method == null) {
            throw new ArgumentNullException("method");
        }
        string response;
        // Without qop, the helper gets no count, client nonce or qop, only the older digest
        // fields.
        if (string.IsNullOrEmpty(this.Qop)) {
            response = AuthenticationHelper.BuildDigestAuthorization(this.Credential.UserName, this.Credential.Password, this.Realm, this.Nonce, method, this.RequestUri, "");
        } else {
            this.nonceCount++;
            response = AuthenticationHelper.BuildDigestAuthorizationWithQop(this.Credential.UserName, this.Credential.Password, this.Realm, this.Nonce, this.nonceCount, this.ClientNonce, this.Qop, method, this.RequestUri, "");
        }
        return "Digest " + response;
    }
}
