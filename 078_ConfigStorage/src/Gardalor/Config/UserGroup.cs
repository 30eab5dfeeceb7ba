using System;

namespace Gardalor.Config
{
	/// <summary>
	/// A group of users and the rights its users have.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class UserGroup
	{
		public UserGroup()
		{
			Id = Guid.NewGuid();
		}

		public Guid Id { get; set; }

		public string Name { get; set; }

		public bool CanConfigure { get; set; }
	}
}
