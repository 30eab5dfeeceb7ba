using System;
using System.Runtime.Serialization;

namespace Gardalor.ConfigProviding
{
	/// <summary>
	/// A failure of the configuration store.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ConfigStorageException : Exception
	{
		protected ConfigStorageException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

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
