/*
 * Holds a digest authentication challenge. Realm and nonce are cut from the header text in the
 * first argument, and qop is read only when that text mentions it. The request URI is stored
 * exactly as passed in the second argument, so one instance belongs to one request URI.
 */
using System;
namespace MideDor.DevCon.Sanyo.TCP
{
    public class DigestChallenge4
    {
        public string Realm;
        public string Nonce;
        public string Uri;
        public string Qop;
        public string ReservedAuthText1;
        public string ReservedAuthText2;
        public DigestChallenge4(string b, string c)
        {
            // Realm and nonce are each read as the text after their key, taken between double
            // quotes, so a header such as realm="cam" yields cam without the quotes.
            this.Realm = LegacyStringHelper.ExtractBetweenChars(b, "realm=", new char[]
            {
                '"'
            }, new char[]
            {
                '"'
            });
            this.Nonce = LegacyStringHelper.ExtractBetweenChars(b, "nonce=", new char[]
            {
                '"'
            }, new char[]
            {
                '"'
            });
            // qop is optional; Qop stays null when the header has none, and otherwise is read up
            // to the next ',' or closing quote.
            if (b.Contains("qop"))
            {
                this.Qop = LegacyStringHelper.ExtractBetweenChars(b, "qop=", new char[]
                {
                    '"'
                }, new char[]
                {
                    ',',
                    '"'
                });
            }
            this.Uri = c;
        }
    }
}
