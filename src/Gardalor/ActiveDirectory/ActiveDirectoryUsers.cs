using System;
using Gardalor.Config;

namespace Gardalor.ActiveDirectory
{
	/// <summary>
	/// A user of Active Directory let into the system; the directory keeps its login and password.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ActiveDirectoryUser : User
	{
		/// <summary>
		/// The user's name with its domain.
		/// </summary>
		public string FullUserName { get; set; }

		public override bool IsExternal => true;

		/// <summary>The password a directory user signs in with, in the form the server's sign-in is handed (Base64 of UTF-8).</summary>
		public static string GetEncryptedPassword(string password)
		{
			return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(password ?? string.Empty));
		}
	}

	/// <summary>
	/// An Active Directory group let into the system as one user, shown by its display name.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ActiveDirectoryGroup : User
	{
		public override bool IsExternal => true;
	}
}
