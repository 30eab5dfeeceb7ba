using System;
using System.IO;
using System.Threading.Tasks;

namespace Gardalor.GenericArchiveParsing
{
    /// <summary>The bounds an archive's times are taken between when none is known (033's player: its backup span).</summary>
    public static class ArchiveDateTimes
    {
        public static readonly DateTime MinDateTime = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static readonly DateTime MaxDateTime = new DateTime(2100, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }

    /// <summary>Whether a drive can be read now (033's player looks for archive folders on the ready ones).</summary>
    public static class DriveInfoProvider
    {
        /// <summary>The drive answers within timeoutMs and is ready; a drive that hangs (a lost network drive) counts as not.</summary>
        public static bool IsAvalibleGetStatisticDynamic(DriveInfo driveInfo, int timeoutMs)
        {
            var check = Task.Run(() => driveInfo.IsReady && driveInfo.TotalSize > 0);
            return check.Wait(timeoutMs) && check.Result;
        }
    }
}
