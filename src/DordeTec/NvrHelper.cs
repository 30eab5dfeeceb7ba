using System;
using Gardalor;
using Gardalor.Config;
using Microsoft.Win32;

namespace DordeTec
{
    /// <summary>
    /// The NVR edition of the standalone server (its -nvrmode switch): it runs as the computer's shell (Windows' logon
    /// shell names the program) and its window is never hidden.
    /// </summary>
    public class NvrHelper
    {
        private readonly StandaloneInfoUpdater _standaloneInfoUpdater;
        private readonly IAppTerminator _appTerminator;
        private readonly IAuthorizator _authorizator;
        private readonly ExportTaskReminder _exportTaskReminder;

        public NvrHelper(bool nvrFlag, StandaloneInfoUpdater standaloneInfoUpdater, IAppTerminator appTerminator, IAuthorizator authorizator,
            ExportTaskReminder exportTaskReminder)
        {
            IsNvrMode = nvrFlag;
            _standaloneInfoUpdater = standaloneInfoUpdater;
            _appTerminator = appTerminator;
            _authorizator = authorizator;
            _exportTaskReminder = exportTaskReminder;
        }

        public bool IsNvrMode { get; private set; }

        /// <summary>In NVR mode, whether Windows' logon shell (Winlogon's Shell value) is this program.</summary>
        public bool IsShellGardalor
        {
            get
            {
                if (!IsNvrMode)
                    return false;
                try
                {
                    var shell = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", "Shell", null) as string;
                    return shell != null && shell.IndexOf(PlatformInfo.MainProcessName, StringComparison.OrdinalIgnoreCase) >= 0;
                }
                catch (Exception ex)
                {
                    ExceptionLogger.LogException(ex, "Logon shell not read");
                    return false;
                }
            }
        }
    }
}
