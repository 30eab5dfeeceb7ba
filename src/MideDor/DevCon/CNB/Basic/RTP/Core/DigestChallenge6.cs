using System;

namespace MideDor.DevCon.CNB.Basic.RTP.Core
{
    /// <summary>
    /// Класс описывающий ответ на попытку аутентификации
    /// </summary>
    public class DigestChallenge6
    {
        public string Realm; //realm
        public string Nonce; //nonce
        public string Method; //Метод
        public string Qop; //используемый метод проверки подлиности
        public string Uri;
        public string Response;

        public DigestChallenge6(string data, string method)
        {
            // Realm and nonce are read as the text between double quotes.
            Realm = LegacyStringHelper.ExtractBetweenChars(data, "realm=", new char[] { '"' }, new char[] { '"' });
            Nonce = LegacyStringHelper.ExtractBetweenChars(data, "nonce=", new char[] { '"' }, new char[] { '"' });
            // qop is read only when present, otherwise it stays null.
            if (data.Contains("qop"))
            {
                // Ends at the first comma or closing quote, so with several qop options only the first
                // is taken.
                Qop = LegacyStringHelper.ExtractBetweenChars(data, "qop=", new char[] { '"' }, new char[] { ',', '"' });
            }
            Method = method;
        }
    }
}
