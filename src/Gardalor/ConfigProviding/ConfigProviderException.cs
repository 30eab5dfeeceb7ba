using System;

namespace Gardalor.ConfigProviding
{
	/// <summary>
	/// A request of the client's ConfigProvider that the server did not carry out (refused, failed, or not reached).
	/// </summary>
	public class ConfigProviderException : Exception
	{
		public ConfigProviderException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
