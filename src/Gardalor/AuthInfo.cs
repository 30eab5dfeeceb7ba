using System;

namespace Gardalor
{
	/// <summary>
	/// The credentials a request comes with: user name and password.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class AuthInfo
	{
		public string UserName { get; set; }

		public string Password { get; set; }

		public UserType UserType { get; set; }

		public static AuthInfo CreateFromStrings(string userName, string password)
		{
			return new AuthInfo { UserName = userName, Password = password };
		}

		/// <summary>The credentials this client connected with (NetworkProtocolProvider's ClientInitArgs); null until it has connected.</summary>
		public static AuthInfo GetCurrent()
		{
			var clientInitArgs = Gardalor.ClientServer.NetworkProtocolProvider.GetClientInitArgs();
			return clientInitArgs == null ? null : clientInitArgs.GetAuthInfo();
		}

		/// <summary>No credentials: for a request whose processor needs none.</summary>
		public static AuthInfo GetDefault()
		{
			return new AuthInfo();
		}

		public override string ToString()
		{
			return UserName;
		}
	}
}
