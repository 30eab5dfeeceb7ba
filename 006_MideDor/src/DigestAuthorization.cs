/*
 * Collects the values for a digest authorization. Realm and nonce are always read from the
 * challenge text, and qop only when the text contains "qop". The nonce count starts at 00000001,
 * and the client nonce is drawn at random once, when the object is built.
 */
using System;

public class DigestAuthorization
    {
        public string Realm;
        public string Nonce;
        public string Username;
        public string Qop;

        public string ClientNonce;

        public string NonceCount;

        public DigestAuthorization(string s, string username)
        {
            Realm = TextUtils.GetFieldValue(s, @"realm=", new char[] { '"' }, new char[] { '"' });
            Nonce = TextUtils.GetFieldValue(s, @"nonce=", new char[] { '"' }, new char[] { '"' });
            if (s.Contains("qop"))
                Qop = TextUtils.GetFieldValue(s, @"qop=", new char[] { '"' }, new char[] { ',', '"' });

            Username = username;
            NonceCount = "00000001";

            byte[] arr = new byte[16];
            byte[] arr1 = new byte[16];
            byte[] arr2 = new byte[16];
            System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(arr);
            System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(arr1);
            System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(arr2);
            // Each buffer gives only its first four bytes, read as an Int32 and written as hex
            // with no fixed width, so the nonce is 6 to 24 characters long.
            ClientNonce = BitConverter.ToInt32(arr, 0).ToString("x2") + BitConverter.ToInt32(arr1, 0).ToString("x2") + BitConverter.ToInt32(arr2, 0).ToString("x2");
        }
    }
