/*
 * Clone copies only server path, user name and password into a new general settings object.
 */
using MiteNo;

internal static class RusGuardSettingsExtensions
{
    public static RusGuardGeneralSettings Clone(this RusGuardGeneralSettings settings)
    {
        return new RusGuardGeneralSettings()
        {
            ServerPath = settings.ServerPath,
            UserName = settings.UserName,
            Password = settings.Password
        };
    }
}
