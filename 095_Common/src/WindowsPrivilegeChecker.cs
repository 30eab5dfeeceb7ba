/*
 * Checks whether the current Windows identity belongs to the built-in Administrators role or is
 * LocalSystem.
 */
using System;
using System.Security.Principal;

public class WindowsPrivilegeChecker
{
    public static bool IsCurrentUserAdministrator()
    {
        try
        {
            using (var identity = WindowsIdentity.GetCurrent()) return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }
        catch (Exception ex) { AppLog.Error(ex, "ThrowExceptionIfUserIsNotAdministrator. ошибка при попытке выяснить привелегированность пользователя!"); }
        // If the check itself throws, the error is logged and true is returned.
        return true;
    }

    public static bool IsRunningAsSystem() { using (var identity = WindowsIdentity.GetCurrent()) return identity.IsSystem; }
}
