using System.IO;
using System.Threading.Tasks;

/// <summary>
/// Whether a drive can be used now: DriveInfo.IsReady, asked on a worker so that a drive that does not answer (a
/// network share gone away) is given up after the time given instead of holding the caller.
/// </summary>
public static class DriveChecker
{
    /// <summary>True when the drive answers ready within timeoutMs; false when it is not ready or does not answer in time.</summary>
    public static bool IsDriveReady(DriveInfo drive, int timeoutMs)
    {
        Task<bool> check = Task.Run(() => drive.IsReady);
        return check.Wait(timeoutMs) && check.Result;
    }
}
