using System;
using System.Collections.Generic;

namespace Gardalor.Rest.User
{
	/// <summary>
	/// The user a REST request is made for, as the resources check it.
	/// </summary>
	public class UserInfo
	{
		public string Name { get; set; }

		public UserRights Rights { get; set; }
	}

	/// <summary>
	/// The rights of a REST request's user, taken from the user's group: configuring, the cameras the user may see
	/// (live or in the archive), the analytics modules forbidden.
	/// </summary>
	public class UserRights
	{
		public bool CanConfigure { get; set; }

		public bool CanAccessEditingAnalystPlugins { get; set; }

		public IEnumerable<Guid> ForbiddenAnaliticModules { get; set; }

		public List<Guid> AvailableCameras { get; set; }
	}
}
