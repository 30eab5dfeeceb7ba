using System;
using System.Runtime.Serialization;

namespace Gardalor.ConfigProviding
{
	/// <summary>
	/// The store is not active: it holds no configuration to give.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ConfigStorageInactiveException : ConfigStorageException
	{
		protected ConfigStorageInactiveException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public ConfigStorageInactiveException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// The store is active but its configuration cannot be read.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ConfigStorageCorruptedException : ConfigStorageException
	{
		protected ConfigStorageCorruptedException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public ConfigStorageCorruptedException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// A configuration to save was not made from the revision the store holds.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ConfigStorageConfigurationSaveException : ConfigStorageException
	{
		protected ConfigStorageConfigurationSaveException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public ConfigStorageConfigurationSaveException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// The demo build may not change the users and groups.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ConfigStorageDemoSaveException : ConfigStorageException
	{
		protected ConfigStorageDemoSaveException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public ConfigStorageDemoSaveException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// A server to attach is in the system already.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ConfigStorageServerAlreadyExistsException : ConfigStorageException
	{
		protected ConfigStorageServerAlreadyExistsException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public ConfigStorageServerAlreadyExistsException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// The store could not be made from the server's own configuration.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ConfigStorageCreationException : ConfigStorageException
	{
		protected ConfigStorageCreationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public ConfigStorageCreationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}

	/// <summary>
	/// The user asking the store is blocked.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ServerUserBlockedException : ConfigStorageException
	{
		protected ServerUserBlockedException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public ServerUserBlockedException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// The login and password given to the store are wrong or lack the right asked for.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ConfigStorageAuthException : ConfigStorageException
	{
		protected ConfigStorageAuthException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public ConfigStorageAuthException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// The user may not configure the system.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ConfigStorageNoRigthsToConfigureException : ConfigStorageException
	{
		protected ConfigStorageNoRigthsToConfigureException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public ConfigStorageNoRigthsToConfigureException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// The server holds cameras the user may not configure, so the user may not detach it.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ConfigStorageServerHasForbiddenCamerasException : ConfigStorageException
	{
		protected ConfigStorageServerHasForbiddenCamerasException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public ConfigStorageServerHasForbiddenCamerasException(string message)
			: base(message)
		{
		}
	}
}
