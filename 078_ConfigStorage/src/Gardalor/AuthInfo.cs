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

		public override string ToString()
		{
			return UserName;
		}
	}
}
