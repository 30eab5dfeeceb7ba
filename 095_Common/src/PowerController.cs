using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

using Gardalor.Util;
using Common.Windows;

internal class PowerController : PowerControllerBase
{
    private const Int32 EWX_SHUTDOWN = 1;
    private const Int32 EWX_REBOOT = 2;
    private const Int32 EWX_FORCE = 4;

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern Boolean CloseHandle(IntPtr handle);

    /// <summary>
    /// Enables SeShutdownPrivilege on the current process token. ExitWindowsEx will not reboot or
    /// shut down without it.
    /// </summary>
    private static Boolean psd_pvt_EnablePrivilege()
    {
        const Int32 TOKEN_ADJUST_PRIVILEGES = 32;
        const Int32 TOKEN_QUERY = 8;
        const Int32 SE_PRIVILEGE_ENABLED = 2;
        const String SE_SHUTDOWN_NAME = "SeShutdownPrivilege";

        IntPtr process = KernelNative.GetCurrentProcess();
        TokenPrivileges privileges;
        IntPtr token = IntPtr.Zero;

        AdvapiNative.OpenProcessToken(process, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref token);

        // A single entry. Its LUID is filled in by LookupPrivilegeValue below.
        privileges.privilegeCount = 1;
        privileges.luid = 0;
        privileges.attributes = SE_PRIVILEGE_ENABLED;

        AdvapiNative.LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref privileges.luid);

        Boolean result = AdvapiNative.AdjustTokenPrivileges(token, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero);
        if (token != IntPtr.Zero)
        {
            CloseHandle(token);
        }
        return result;
    }

    public void Reboot()
    {
        if (psd_pvt_EnablePrivilege())
        {
            // EWX_FORCE closes applications without waiting for them to respond.
            UserNative.ExitWindowsEx(EWX_REBOOT | EWX_FORCE, 0);
        }
    }

    public void Shutdown()
    {
        if (psd_pvt_EnablePrivilege())
        {
            UserNative.ExitWindowsEx(EWX_SHUTDOWN | EWX_FORCE, 0);
        }
    }
}
