using System;

namespace Gardalor.Config
{
	/// <summary>
	/// A user of the system, the hash of the user's password, and the group that gives the user's rights.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class User
	{
		public User()
		{
			Id = Guid.NewGuid();
		}

		public Guid Id { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// The name shown for the user where it differs from the login (an Active Directory group's).
		/// </summary>
		public string DisplayName { get; set; }

		public string Comment { get; set; }

		public string PassHash { get; set; }

		public UserGroup Group { get; set; }

		/// <summary>
		/// Set by an administrator: the user may not log in.
		/// </summary>
		public bool IsBlocked { get; set; }

		/// <summary>
		/// The user comes from outside the system (Active Directory): its login and password are not kept here.
		/// </summary>
		public virtual bool IsExternal => false;

		/// <summary>
		/// The user logs in with the account of a union (a system of systems).
		/// </summary>
		public virtual bool IsUnionUser => false;

		/// <summary>
		/// The user's group administers the system (the gateway's requests skip the group's other rights for it).
		/// </summary>
		public bool IsAdministrator => Group != null && Group.IsAdmin;

		public void ApplyPassword(string passHash)
		{
			PassHash = passHash;
		}

		/// <summary>The credentials the user's requests carry: the server compares the password with PassHash.</summary>
		public AuthInfo GetAuthInfo()
		{
			return AuthInfo.CreateFromStrings(Name, PassHash);
		}
	}
}
