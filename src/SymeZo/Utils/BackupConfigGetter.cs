/*
 * Reads the common config kept in a local backup file under the app data folder, through a
 * CycledFileKeeper built once in static fields. TryGetBackupLocalConfig ignores the keeper's
 * success flag and returns whatever the keeper placed in its out value.
 */
namespace SymeZo.Utils
{
    using System.IO;
    using Gardalor;
    using Gardalor.Config;
    using Gardalor.Util;

    public static class BackupConfigGetter
    {
        public static CommonConfig TryGetBackupLocalConfig()
        {
            CommonConfig commonConfig;
            CommonConfigKeeper.TryGetData(out commonConfig);
            return commonConfig;
        }

        private static readonly string FilePath = Path.Combine(Path.Combine(
            AppDataLocator.GetAppDataPath(), 
            "ConfigStorageBackup"), 
            "BackupConfig.CmnConf");

        private static readonly IMcLogger Logger = SymeZo.Logger.GetLogger(
            "Local_Backup_Getter");

        /// <summary>
        /// Declared after FilePath and Logger because static fields are initialised in textual
        /// order, so both are set when the keeper is built.
        /// </summary>
        private static readonly CycledFileKeeper<CommonConfig>
            CommonConfigKeeper = new CycledFileKeeper<CommonConfig>(FilePath, Logger, false, false);
    }
}
