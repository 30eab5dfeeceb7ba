using System;

namespace Gardalor.Util
{
	/// <summary>
	/// Reads the host and port out of a server's address, which may come with or without its scheme.
	/// </summary>
	public static class UrlHelper
	{
		public static string GetHostFromUrl(string url)
		{
			return ToUri(url).Host;
		}

		/// <summary>
		/// The address's port, or defaultPort when the address names none.
		/// </summary>
		public static int GetPortFromUrl(string url, int defaultPort)
		{
			var uri = ToUri(url);
			return uri.IsDefaultPort && !HasExplicitPort(url, uri) ? defaultPort : uri.Port;
		}

		/// <summary>
		/// The address's host with its port ("host:port"), the port left out when the address names its scheme's
		/// default one (WebSocketConnectionInfo puts it under the web-socket scheme of the same security).
		/// </summary>
		public static string GetHostAndPortFromUrl(string url)
		{
			return ToUri(url).Authority;
		}

		private static Uri ToUri(string url)
		{
			return new Uri(url.Contains("://") ? url : "http://" + url);
		}

		/// <summary>
		/// The address with the parts after it, one '/' between each ("http://host:8889/" and "api" give
		/// "http://host:8889/api"); no address (a server's missing outer one) stays none.
		/// </summary>
		public static string CombineUrl(string url, params string[] parts)
		{
			if (url == null)
				return null;
			var combined = url.TrimEnd('/');
			foreach (var part in parts)
				combined += "/" + part.Trim('/');
			return combined;
		}

		private static bool HasExplicitPort(string url, Uri uri)
		{
			return url.Contains(":" + uri.Port);
		}
	}
}
