/*
 * Serializable connection parameters for the picture database, edited by the settings window and
 * used by the event processor to obtain its poller; Equals compares them and Clone copies them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Gardalor;

namespace GyrfalconPlugin
{
	[Serializable]
	public class ConnectionSettings : IEquatable<ConnectionSettings>, IValidatable<ConnectionSettings>, ICloneable
	{
		[NonSerialized]
		private const string DefaultServerIp = "127.0.0.1";

		[NonSerialized]
		private const int DefaultPort = 3306;

		[NonSerialized]
		private const string DefaultUserName = "root";

		[NonSerialized]
		private const string DefaultUserPassword = "root";

		/// <summary>
		/// OptionalField lets data saved without these fields still load; deserialization runs no
		/// constructor, so a missing field comes back null or zero, not the defaults below.
		/// </summary>
		[OptionalField]
		private string _serverIp;

		[OptionalField]
		private int _port;

		[OptionalField]
		private string _userName;

		[OptionalField]
		private string _userPassword;

		public string ServerIp
		{
			get { return _serverIp; }
			set { _serverIp = value; }
		}

		public int Port
		{
			get { return _port; }
			set { _port = value; }
		}

		public string UserName
		{
			get { return _userName; }
			set { _userName = value; }
		}

		public string UserPassword
		{
			get { return _userPassword; }
			set { _userPassword = value; }
		}

		public ConnectionSettings()
		{
			_serverIp = DefaultServerIp;
			_port = DefaultPort;
			_userName = DefaultUserName;
			_userPassword = DefaultUserPassword;
		}

		public bool Equals(ConnectionSettings other)
		{
			// Strings compare by value, so two separately built settings with the same four values
			// are equal.
			return _serverIp == other.ServerIp && _port == other.Port && _userName == other.UserName &&
			       _userPassword == other.UserPassword;
		}

		public bool Validate(IValidator<ConnectionSettings> validator, out IEnumerable<string> rules)
		{
			rules = validator.Rules(this);
			return validator.IsValid(this);
		}

		public object Clone()
		{
			// All four values are immutable strings or an int, so the copy can be edited without
			// touching this one.
			return new ConnectionSettings
			{
				ServerIp = ServerIp,
				Port = Port,
				UserName = UserName,
				UserPassword = UserPassword
			};
		}
	}
}
