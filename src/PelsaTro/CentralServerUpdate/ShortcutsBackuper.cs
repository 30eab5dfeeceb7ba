/*
 * Copies each shortcut folder from SysPaths.ShortcutsPath into a same-named subfolder of the
 * output directory. Restore copies each backup subfolder under SysPaths.SystemShortcutsPath. Both
 * methods return the top-level file paths of the copied folders as one string.
 */
namespace PelsaTro.CentralServerUpdate {
	using PelsaTro.Utils;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	internal class ShortcutsBackuper {
		public string BackupShortcuts(string outputDirectoryPath) {
			var directories = new List<string>();
			foreach(string shortcutPath in SysPaths.ShortcutsPath) {
				var shortcutInfo = new DirectoryInfo(shortcutPath);
				// Only the last path segment is kept, so two source folders with the same name map
				// to one backup folder.
				string pathToBackup = Path.Combine(outputDirectoryPath, shortcutInfo.Name);
				FileSystem.ReplaceDirectory(shortcutPath, pathToBackup, copySubDirs: true);
				var backupDirInfo = new DirectoryInfo(pathToBackup);
				// Lists top-level files only; files in copied subfolders are not listed.
				directories.AddRange(
					backupDirInfo.EnumerateFiles()
						.Select(info => info.FullName));
			}

			// Starting from an empty seed puts a newline before every path, so "a" and "b" give
			// "\na\nb", and no files give "".
			string backedUpPaths = directories.Aggregate(string.Empty, (s, s1) => s + Environment.NewLine + s1);
			return backedUpPaths;
		}

		public string RestoreBackupShortcuts(string backupShortcutsDirectory) {
			var directories = new List<string>();
			var backupDirInfo = new DirectoryInfo(backupShortcutsDirectory);
			foreach(var directoryInfo in backupDirInfo.GetDirectories()) {
				// Each folder is restored under the system shortcuts path, whichever source path
				// it was backed up from.
				string backupTo = Path.Combine(SysPaths.SystemShortcutsPath, directoryInfo.Name);
				FileSystem.ReplaceDirectory(directoryInfo.FullName, backupTo, copySubDirs: true);
				var backedDirInfo = new DirectoryInfo(backupTo);
				directories.AddRange(
					backedDirInfo.EnumerateFiles()
					.Select(info => info.FullName));
			}

			string backedUpPaths = directories.Aggregate(string.Empty, (s, s1) => s + Environment.NewLine + s1);
			return backedUpPaths;
		}
	}
}
