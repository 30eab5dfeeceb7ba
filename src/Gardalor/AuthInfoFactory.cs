using System;
using System.Text;

namespace Gardalor
{
    /// <summary>
    /// Makes the credentials a request comes with from its HTTP Authorization header (Basic: the user's name and
    /// password hash, base64) and its UserType header; null when the header holds no Basic credentials.
    /// </summary>
    public static class AuthInfoFactory
    {
        private const string BasicScheme = "Basic ";

        public static AuthInfo Create(string authorization, string userType)
        {
            if (authorization == null || !authorization.StartsWith(BasicScheme, StringComparison.OrdinalIgnoreCase))
                return null;
            string credentials;
            try
            {
                credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(BasicScheme.Length).Trim()));
            }
            catch (FormatException)
            {
                return null;
            }
            var separator = credentials.IndexOf(':');
            if (separator < 0)
                return null;
            var authInfo = AuthInfo.CreateFromStrings(credentials.Substring(0, separator), credentials.Substring(separator + 1));
            UserType type;
            if (userType != null && Enum.TryParse(userType, true, out type))
                authInfo.UserType = type;
            return authInfo;
        }
    }
}
