/*
 * Copies binaries in either direction between the installation folder given at construction and a
 * backup folder, then reports what ended up in the target. Both methods log the direction and hand
 * the copying to FileSystem.CopyFiles. They then list the top-level files of the target folder.
 */
using System.IO;
using System.Linq;
using PelsaTro.Utils;

namespace PelsaTro.CentralServerUpdate
{
    using UpdaterCommon;
    class BinariesBackuper
    {
        private readonly string _installationPath;

        public BinariesBackuper(string installationPath)
        {
            _installationPath = installationPath;
        }

        public string BackupBinaries(string outputDirectoryPath)
        {
            Logger.WriteToLog(string.Format("Копируем бинарники из {0} в {1}.", _installationPath, outputDirectoryPath));
            
            FileSystem.CopyFiles(_installationPath, outputDirectoryPath);

            var directoryInfo = new DirectoryInfo(outputDirectoryPath);
            // Each full path is prefixed with Environment.NewLine, so files a.dll and b.dll give
            // NewLine + path of a.dll + NewLine + path of b.dll. The result therefore starts with
            // a newline, an empty folder yields an empty string, and files in subfolders are not
            // listed.
            var result = directoryInfo.EnumerateFiles().Select(info => info.FullName).Aggregate(string.Empty, (s, s1) => s + System.Environment.NewLine + s1);
            return result;
        }

        public string RestoreBackupBinaries(string backupBinariesDirectory)
        {
            Logger.WriteToLog(string.Format("Восстанавливаем бинарники из {0} в {1}.", backupBinariesDirectory, _installationPath));

            FileSystem.CopyFiles(backupBinariesDirectory, _installationPath);

            var directoryInfo = new DirectoryInfo(_installationPath);
            var result = directoryInfo.EnumerateFiles().Select(info => info.FullName).Aggregate(string.Empty, (s, s1) => s + System.Environment.NewLine + s1);
            return result;
        }
    }
}
