using System.Linq;

namespace Gardalor.ClientServer
{
    /// <summary>The raw requests answered, told in the server's "Access" log.</summary>
    public static class AccessLogger
    {
        public static void LogRequest(string requestName)
        {
            LoggerFactory.GetLogger("Access").LogInfo("Запрос " + requestName);
        }
    }

    /// <summary>The health of the disks the server's archive lies on, from their S.M.A.R.T. state.</summary>
    public static class ArchiveStatusEvaluator
    {
        /// <summary>True when a disk reports a failing state, false when every disk that tells reports a good one,
        /// null when none tells.</summary>
        public static bool? GetErrorState(ServerInfoEx serverInfo)
        {
            var told = (serverInfo.HardDrivesSMART ?? new System.Collections.Generic.List<DriveHardwareSmartInfo>())
                .Where(d => d.IsDriveCorrect.HasValue).ToList();
            if (told.Count == 0)
                return null;
            return told.Any(d => d.IsDriveCorrect == false);
        }
    }

    /// <summary>The state of the running server's archive as the drive status reads it.</summary>
    public static class ArchiveSettings
    {
        /// <summary>The frames the archive had to drop for want of room (its shrinked frames); 0 without an archive.</summary>
        public static int ShrinkedFramesCount
        {
            get
            {
                var archive = ServerContext.GetCameraDataProvider();
                return archive == null ? 0 : archive.GetStatsSnapshot().GetShrinkedCount();
            }
        }
    }
}
