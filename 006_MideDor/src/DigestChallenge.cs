/*
 * Pulls realm, nonce and, when the text mentions qop, the qop value out of an authentication
 * header string and keeps them with the request URI; Algorithm and Response are not set here.
 */
using System;

public class DigestChallenge
{
    public string Realm;
    public string Nonce;
    public string DigestUri;
    public string Qop;
    public string Algorithm;
    public string Response;

    public DigestChallenge(string sAuthInfo, string uri)
    {
        Realm = RvUtils.GetFieldValue(sAuthInfo, "realm=", new char[]{'"'}, new char[]{'"'});
        Nonce = RvUtils.GetFieldValue(sAuthInfo, "nonce=", new char[]{'"'}, new char[]{'"'});
        if (sAuthInfo.Contains("qop"))
        {
            Qop = RvUtils.GetFieldValue(sAuthInfo, "qop=", new char[]{'"'}, new char[]{',', '"'});
        }

        DigestUri = uri;
    }
}
