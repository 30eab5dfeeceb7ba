using System;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// The addresses a server is reached at: inside its network (local) and from outside (external). Two
    /// ServerUrls with the same addresses are the same server's.
    /// </summary>
    public class ServerUrls : IEquatable<ServerUrls>
    {
        public ServerUrls(string localUrl)
            : this(localUrl, null)
        {
        }

        /// <summary>The addresses of the location for the protocol the client talks.</summary>
        public ServerUrls(ServerLocation location, Gardalor.Network.NetworkProtocol protocol)
            : this(location.GetServerUrl(protocol), location.GetExternalServerUrl(protocol))
        {
        }

        public ServerUrls(string localUrl, string externalUrl)
        {
            LocalUrl = localUrl;
            ExternalUrl = externalUrl;
        }

        public string LocalUrl { get; private set; }

        public string ExternalUrl { get; private set; }

        public bool Equals(ServerUrls other)
        {
            return other != null && string.Equals(LocalUrl, other.LocalUrl, StringComparison.OrdinalIgnoreCase)
                && string.Equals(ExternalUrl, other.ExternalUrl, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ServerUrls);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(LocalUrl ?? string.Empty) * 397
                ^ StringComparer.OrdinalIgnoreCase.GetHashCode(ExternalUrl ?? string.Empty);
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(ExternalUrl) ? LocalUrl : LocalUrl + " (" + ExternalUrl + ")";
        }
    }

    public static class ServerUrlsExtensions
    {
        /// <summary>True when there are no addresses, or neither address is given.</summary>
        public static bool IsUrlsNullOrEmpty(this ServerUrls urls)
        {
            return urls == null || (string.IsNullOrEmpty(urls.LocalUrl) && string.IsNullOrEmpty(urls.ExternalUrl));
        }
    }
}
