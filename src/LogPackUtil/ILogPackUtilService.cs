/*
 * Contract for packing logs over a local time window, optionally with configuration and system
 * info, and for opening the log folder or viewer.
 */
using System;

namespace LogPackUtil
{
    internal interface ILogPackUtilService
    {
        void PackLogs(DateTime startTimeLocal, DateTime endTimeLocal, bool saveConfiguaration, bool saveSystemInfo);

        void OpenFolderWithLogs();

        void OpenLogViewer();
    }
}
