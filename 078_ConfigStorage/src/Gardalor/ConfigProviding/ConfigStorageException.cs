using System;

namespace Gardalor.ConfigProviding
{
	/// <summary>
	/// A failure of the configuration store.
	/// </summary>
	[Serializable]
	public class ConfigStorageException : Exception
	{
		public ConfigStorageException(string message)
			: base(message)
		{
		}

		public ConfigStorageException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
