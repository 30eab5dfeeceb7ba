/*
 * Builds a new general settings object holding the source's ServerPath, UserName and Password.
 */
using MiteNo;

static class Extensions
{
	public static RusGuardGeneralSettings DeepClone(this RusGuardGeneralSettings s)
	{
		return new RusGuardGeneralSettings()
		{
			ServerPath = s.ServerPath,
			UserName = s.UserName,
			Password = s.Password
		};
	}
}
