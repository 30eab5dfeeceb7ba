using System;
using System.Collections.Generic;

namespace Gardalor.ClientServer.Rtsp.Utils
{
    /// <summary>
    /// Reads the query of an RTSP url (rtsp://host:port/rtsp?channelid=...&amp;login=...) into its parameters, keyed
    /// by the lowercased name, as RtspSourceParams looks them up; values are unescaped, and a name given twice keeps
    /// its last value. A url without a query gives no parameters.
    /// </summary>
    internal static class RtspQueryParser
    {
        public static Dictionary<string, string> Parse(string url)
        {
            if (url == null)
                throw new ArgumentNullException("url");

            var parameters = new Dictionary<string, string>();
            var queryStart = url.IndexOf('?');
            if (queryStart < 0)
                return parameters;

            foreach (var pair in url.Substring(queryStart + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = pair.IndexOf('=');
                var name = separator < 0 ? pair : pair.Substring(0, separator);
                var value = separator < 0 ? string.Empty : pair.Substring(separator + 1);
                parameters[Uri.UnescapeDataString(name).Trim().ToLowerInvariant()] = Uri.UnescapeDataString(value);
            }

            return parameters;
        }
    }
}
