/*
 * Wipes stored configuration at startup, but only when running in service mode and the plugin
 * config sets ShouldHardRemoveConfigOnStart. It deletes three config subdirectories of the data
 * directory, then every top-level file there except those whose path contains "licence.lic".
 * Failures are written to the console instead of being thrown, so startup goes on.
 */
using System;
using System.IO;
using Gardalor.Util;

public static class ConfigFilesCleanHelper
{
    public static void RemoveStaleConfigFiles(AppConfigProvider moduleConfigLoader)
    {
        var needHardClean = moduleConfigLoader.GetPluginConfig().ShouldHardRemoveConfigOnStart;
        if (ArchiveFlags.IsServiceMode() && needHardClean)
        {
            try
            {
                DirectoryHelper.TryDeleteDirectoryWithFiles(Path.Combine(AppPaths.GetDataDirectory(), "ConfigStorageBackup"));
                DirectoryHelper.TryDeleteDirectoryWithFiles(Path.Combine(AppPaths.GetDataDirectory(), "ConfigStorage"));
                DirectoryHelper.TryDeleteDirectoryWithFiles(Path.Combine(AppPaths.GetDataDirectory(), "ServerConfigs"));
                // Only top-level files are listed. The licence check is a substring match on the
                // full path, and each delete has its own catch so one failing file doesn't stop
                // the rest.
                var configsFiles = Directory.GetFiles(AppPaths.GetDataDirectory());
                foreach (var file in configsFiles)
                {
                    if (file.Contains("licence.lic"))
                    {
                        continue;
                    }

                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Ошибка при удалении конфиг файлов. {ex.Message}");
                    }
                }
            }
            catch (Exception e)
            {
                // This outer catch handles errors outside the per-file loop, such as listing the
                // data directory.
                Console.WriteLine($"Ошибка при удалении конфиг файлов. {e.Message}");
            }
        }
    }
}
