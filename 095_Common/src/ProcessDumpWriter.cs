/*
 * Writes a minidump of the running process to a given file through the native MiniDumpWriteDump
 * call, passing the calling thread and its current exception pointers; failures are logged, not
 * thrown.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

/// <summary>
/// Process dump creation
/// </summary>
internal class ProcessDumpWriter : DumpWriterBase
{
    /// <summary>
    /// Dump type 0 requests the smallest standard minidump.
    /// </summary>
    const int MiniDumpNormal = 0;

    /// <summary>
    /// Создание дампа приложения для указанного имени файла
    /// </summary>
    /// <param name="fileName"></param>
    public void WriteDumpFile(string fileName)
    {
        try
        {
            using (var proc = Process.GetCurrentProcess())
            {
                // ClientPointers = 1 marks the exception pointers as addresses inside the dumped
                // process.
                var d = new MinidumpExceptionInfo
                {
                    ThreadId = DumpProcessHelper.GetCurrentThreadId(),
                    ExceptionPointers = Marshal.GetExceptionPointers(),
                    ClientPointers = 1
                };

                using (var sw = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
                    if (sw.SafeFileHandle != null)
                        MiniDumpNative.MiniDumpWriteDump(proc.Handle, (uint)proc.Id, sw.SafeFileHandle.DangerousGetHandle(), MiniDumpNormal, ref d, IntPtr.Zero, IntPtr.Zero);
            }
        }
        catch (Exception ex)
        {
            AppLog.LogException(ex, "Не удалось создать дамп приложения");
        }
    }
}
