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

		public string PassHash { get; set; }

		public UserGroup Group { get; set; }

		/// <summary>
		/// Set by an administrator: the user may not log in.
		/// </summary>
		public bool IsBlocked { get; set; }

		public void ApplyPassword(string passHash)
		{
			PassHash = passHash;
		}
	}
}
