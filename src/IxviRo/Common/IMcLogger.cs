/*
 * Logging contract with a name and separate entry points for info, error, debug and exception
 * messages.
 */
using System;

namespace IxviRo.Common
{
    public interface IMcLogger
    {
        string Name { get; }
        void LogInfo(string info);
        void LogError(string info);
        void LogException(Exception e, string info);
        void LogDebug(string info);
        void LogDebugException(Exception ex, string info);
        void LogInfoException(Exception ex, string info);
    }
}
