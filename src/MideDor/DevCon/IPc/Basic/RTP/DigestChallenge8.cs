/*
 * Holds the parts of an authentication challenge string. Realm and nonce are read between double
 * quotes, qop only when the text contains "qop", and the method is stored as passed in.
 */
using System;
using System.Linq;

namespace MideDor.DevCon.IPc.Basic.RTP
{
    public class DigestChallenge8
    {
        public string Realm;
        public string Nonce;
        public string Method;
        public string Qop;
        public string Opaque;
        public string Uri;

        //authentication container
        public DigestChallenge8(string challenge, string method) 
        {
            this.Realm = LegacyStringHelper.ExtractBetweenChars(challenge, "realm=", new char[] { '"' }, new char[] { '"' });
            this.Nonce = LegacyStringHelper.ExtractBetweenChars(challenge, "nonce=", new char[] { '"' }, new char[] { '"' });
            // The qop value may end at a comma as well as a quote, so a list of several qop
            // options can be cut to its first entry.
            if (challenge.Contains("qop"))
                this.Qop = LegacyStringHelper.ExtractBetweenChars(challenge, "qop=", new char[] { '"' }, new char[] { ',', '"' });
            this.Method = method;
        }

    }
}
