using System;

namespace Gardalor.ConfigProviding
{
	/// <summary>
	/// The store is not active: it holds no configuration to give.
	/// </summary>
	[Serializable]
	public class ConfigStorageInactiveException : ConfigStorageException
	{
		public ConfigStorageInactiveException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// The store is active but its configuration cannot be read.
	/// </summary>
	[Serializable]
	public class ConfigStorageCorruptedException : ConfigStorageException
	{
		public ConfigStorageCorruptedException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// A configuration to save was not made from the revision the store holds.
	/// </summary>
	[Serializable]
	public class ConfigStorageConfigurationSaveException : ConfigStorageException
	{
		public ConfigStorageConfigurationSaveException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// The demo build may not change the users and groups.
	/// </summary>
	[Serializable]
	public class ConfigStorageDemoSaveException : ConfigStorageException
	{
		public ConfigStorageDemoSaveException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// A server to attach is in the system already.
	/// </summary>
	[Serializable]
	public class ConfigStorageServerAlreadyExistsException : ConfigStorageException
	{
		public ConfigStorageServerAlreadyExistsException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// The store could not be made from the server's own configuration.
	/// </summary>
	[Serializable]
	public class ConfigStorageCreationException : ConfigStorageException
	{
		public ConfigStorageCreationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}

	/// <summary>
	/// The login and password given to the store are wrong or lack the right asked for.
	/// </summary>
	[Serializable]
	public class ConfigStorageAuthException : ConfigStorageException
	{
		public ConfigStorageAuthException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// The user may not configure the system.
	/// </summary>
	[Serializable]
	public class ConfigStorageNoRigthsToConfigureException : ConfigStorageException
	{
		public ConfigStorageNoRigthsToConfigureException(string message)
			: base(message)
		{
		}
	}
}
