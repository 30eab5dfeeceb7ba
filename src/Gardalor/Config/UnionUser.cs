using System;

namespace Gardalor.Config
{
	/// <summary>
	/// A user who logs in with the account of a union (a system of systems) under the account's name.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class UnionUser : User
	{
		public string AccountName { get; set; }

		public override bool IsUnionUser => true;
	}
}
