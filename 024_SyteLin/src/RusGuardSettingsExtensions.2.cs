/*
 * Makes a new general settings object holding the source's server path, user name and password.
 */
using MiteNo;

internal static class RusGuardSettingsExtensions
{
	public static RusGuardGeneralSettings Clone(this RusGuardGeneralSettings settings)
	{
		return new RusGuardGeneralSettings
		{
			ServerPath = settings.ServerPath,
			UserName = settings.UserName,
			Password = settings.Password
		};
	}
}
