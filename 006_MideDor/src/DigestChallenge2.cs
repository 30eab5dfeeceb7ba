using System;
using Basic; using System.Linq; using System.Net; using System.Xml.Linq; using System.IO; using System.Collections; using System.Xml; using System.Xml.XPath; using System.Runtime.Serialization.Json; using System.Text; using System.Collections.Generic; using System.Threading;

/// <summary>
/// Holds the values from a digest WWW-Authenticate challenge and the URI the response will be
/// computed for.
/// </summary>
public class DigestChallenge2
{
    public string Realm;

    public string Nonce;

    public string DigestUri;

    public string Qop;

    public string Opaque;

    public string HashAlgorithm;


    public DigestChallenge2(string header, string uri) {
        this.Realm = StringHelper.GetFieldValue(header, "realm=", new char[]{'"'}, new char[]{'"'});
        this.Nonce = StringHelper.GetFieldValue(header, "nonce=", new char[]{'"'}, new char[]{'"'});
        // qop is read only when the header contains it, so Qop stays null for challenges without
        // it. The value ends at the next comma or at its closing quote.
        if (header.Contains("qop"))
        {
            this.Qop = StringHelper.GetFieldValue(header, "qop=", new char[]{'"'}, new char[]{',', '"'});
        }

        this.DigestUri = uri;
    }
}
