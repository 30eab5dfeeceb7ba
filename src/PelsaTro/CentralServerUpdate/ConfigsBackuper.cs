/*
 * Copies the application's configuration files to a given folder and back, returning a text
 * listing of the resulting files for logging.
 */
using System;
using System.IO;
using System.Linq;

namespace PelsaTro.CentralServerUpdate
{
	internal class ConfigsBackuper
	{
		private static string ConfigsPath
		{
			get { return SysPaths.AppConfigsPath; }
		}

		/// <summary>
		/// Returns empty when the config folder is missing. Otherwise it lists the full names of
		/// the top-level files in outputDirPath, each preceded by Environment.NewLine, so the text
		/// begins with a line break.
		/// </summary>
		public string BackupConfigs(string outputDirPath)
		{
			if (!Directory.Exists(ConfigsPath))
			{
				UpdaterCommon.Logger.LogError(string.Format("Путь к конфигам {0} не найден. Бэкап конфигов не был сделан.", ConfigsPath));
				return string.Empty;
			}

			UpdaterCommon.Logger.WriteToLog(String.Format("Копируем конфиги из {0} в {1}.", ConfigsPath, outputDirPath));
			Utils.FileSystem.CopyFiles(ConfigsPath, outputDirPath);
			var directory = new DirectoryInfo(outputDirPath);
			return
				directory.EnumerateFiles()
					.Select(info => info.FullName)
					.Aggregate(String.Empty,
						(s, s1) => s + Environment.NewLine + s1);
		}

		/// <summary>
		/// Unlike BackupConfigs, it copies without first checking that the source folder exists,
		/// and it lists the config folder afterwards.
		/// </summary>
		public string RestoreConfigsFromBackup(string backupConfigsFolder)
		{
			UpdaterCommon.Logger.WriteToLog(String.Format("Восстанавливаем конфиги из {0} в {1}.", backupConfigsFolder, ConfigsPath));
			Utils.FileSystem.CopyFiles(backupConfigsFolder, ConfigsPath);
			var directory = new DirectoryInfo(ConfigsPath);
			return
				directory.EnumerateFiles()
					.Select(info => info.FullName)
					.Aggregate(String.Empty,
						(s, s1) => s + Environment.NewLine + s1);
		}
	}
}
