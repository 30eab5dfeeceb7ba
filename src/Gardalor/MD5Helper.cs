using System.Security.Cryptography;
using System.Text;

namespace Gardalor
{
    /// <summary>MD5 of a text's UTF-8 bytes (password hashes, HTTP digest authentication).</summary>
    public static class MD5Helper
    {
        /// <summary>The hash as 32 upper-case hex digits.</summary>
        public static string MD5Hash(string text)
        {
            var hex = new StringBuilder(32);
            foreach (byte b in MD5HashBytes(text))
                hex.Append(b.ToString("X2"));
            return hex.ToString();
        }

        /// <summary>The hash, or an empty text for an empty or missing one (no password).</summary>
        public static string MD5HashWithCheckEmpty(string text)
        {
            return string.IsNullOrEmpty(text) ? string.Empty : MD5Hash(text);
        }

        /// <summary>The hash of a file's bytes, as 32 upper-case hex digits.</summary>
        public static string MD5HashFromFile(string path)
        {
            var hex = new StringBuilder(32);
            using (var md5 = MD5.Create())
            using (var stream = System.IO.File.OpenRead(path))
            {
                foreach (byte b in md5.ComputeHash(stream))
                    hex.Append(b.ToString("X2"));
            }
            return hex.ToString();
        }

        public static byte[] MD5HashBytes(string text)
        {
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(Encoding.UTF8.GetBytes(text));
            }
        }
    }
}
