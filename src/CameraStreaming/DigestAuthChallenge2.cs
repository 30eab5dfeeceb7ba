/*
 * Parses a digest authentication challenge text, pulling the quoted realm and nonce values and,
 * when present, the qop value into public fields.
 */
using System;
using StreamHelpers;


namespace CameraStreaming
{
    public class DigestAuthChallenge2
    {
        public string Realm;
        public string Nonce;
        public string Username;
        public string Qop;
        public string Algorithm;
        public string Opaque;

        public DigestAuthChallenge2(
                 string data,
                 string uri)
        {
            Realm = LegacyStringHelper.ExtractBetweenChars(
                                 data,
                                 "realm=",
                                 new char[] { '"' },
                                 new char[] { '"' });
            Nonce = LegacyStringHelper.ExtractBetweenChars(
                                 data,
                                 "nonce=",
                                 new char[] { '"' },
                                 new char[] { '"' });
            // This is a plain case-sensitive substring test; without a match Qop stays null.
            if (data.Contains("qop"))
            {
                // Unlike realm and nonce, the set of end characters also includes a comma.
                Qop = LegacyStringHelper.ExtractBetweenChars(
                                     data,
                                     "qop=",
                                     new char[] { '"' },
                                     new char[] { ',', '"' });
            }
            // Username takes the uri argument as given; the constructor leaves Algorithm and
            // Opaque unset.
            Username = uri;
        }
    }
}
