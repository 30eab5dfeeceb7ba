/*
 * Holds a domain name, user name and password that are set once in the constructor and then only
 * read. The type is marked for serialization, and two instances are equal when all three strings
 * match.
 */
using System;
using GUISDK;
using GUISDK.Helpers;


namespace ParsecPlugin.Settings.GeneralSettings{
	[Serializable]
	[GardalorSerializable]
	class DomainConnectionSettings{
		private string _domainName;
		private string _userName;
		private string _password;

		public DomainConnectionSettings(string domainName, string userName, string password){
			_domainName = domainName;
			_userName = userName;
			_password = password;
		}

		public string DomainName{
			get { return _domainName; }
		}

		public string UserName{
			get { return _userName; }
		}

		public string Password{
			get { return _password; }
		}

		public override bool Equals(object obj)
		{
			DomainConnectionSettings other = obj as DomainConnectionSettings;
			if (other == null)
				return false;

			// String == compares ordinally and treats two nulls as equal.
			return DomainName == other.DomainName &&
			       UserName == other.UserName &&
			       Password == other.Password;
		}
	}

}
