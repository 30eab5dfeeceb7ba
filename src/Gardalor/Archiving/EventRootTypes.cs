using System;

namespace Gardalor.Archiving
{
	/// <summary>
	/// The branches of the unified log's event tree, as flags (UserGroup.ForbiddenEventTypesInUnifiedLog): no branch is
	/// named, so a group's value is kept as the number it is given.
	/// </summary>
	[Flags]
	public enum EventRootTypes
	{
		None = 0
	}
}
