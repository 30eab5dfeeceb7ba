namespace Gardalor.Config
{
	/// <summary>
	/// A group's precedence for turning cameras (UserGroup.PtzPriority): a number from -1 to 100, kept as it is given
	/// (no level is named).
	/// </summary>
	public enum PtzPriorityLevel
	{
	}
}
