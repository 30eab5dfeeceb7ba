/*
 * Exports five registry branches to .reg files in a directory, in both the 64-bit and 32-bit
 * registry views, and imports such files back. A backup pass runs two exports per branch, each in
 * its own try, so a failure is logged and the next export still runs. It then logs the value names
 * of the same branches through RegistryLogger. A restore pass picks the 64-bit or 32-bit import
 * for each file from its path. All export and import work goes through the WinRegistryHelper built
 * from the injected process service.
 */
namespace PelsaTro.CentralServerUpdate {
	using PelsaTro.Exceptions;
	using PelsaTro.Utils;
	using System;
	using System.IO;
	using UpdaterCommon;

	internal class RegistryBackuper {
		#region Fields

		/// <summary>
		/// The index of each branch becomes the number in its backup file names, such as
		/// RegistryBackup2_x64.reg for the Run key. Restore does not use this order. LogRegistry
		/// lists the same branches separately, so changes here must be repeated there.
		/// </summary>
		private static readonly string[] RegistryKeys = {
									$"HKCU\\SOFTWARE\\{"Brirarel"}",
									$"HKLM\\SOFTWARE\\{"Brirarel"}",
									"HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run",
									"HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall",
									$"HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\{"Brirarel"}Server"
								};

		private readonly WinRegistryHelper _registryHelper;

		#endregion

		#region Construct

		public RegistryBackuper(IProcessService processService) {
			_registryHelper = new WinRegistryHelper(processService);
		}

		#endregion

		#region Methods

		public void BackupRegistry(string outputDirectoryPath) {
			for (int i = 0; i < RegistryKeys.Length; i++) {
				// ---- x64
				string branchBackup64Path = Path.Combine(outputDirectoryPath, $"RegistryBackup{i}_x64.reg");
				Logger.WriteToLog($"Бэкапим ветку реестра {RegistryKeys[i]} в {branchBackup64Path}.");
				try {
					// A false result is turned into an exception so the catch below logs it the
					// same way as a thrown error. Nothing is rethrown, so the caller is never told
					// that a branch failed.
					if(!_registryHelper.Export64(RegistryKeys[i], branchBackup64Path)) {
						throw new RegistryBackuperException("Утилита вернула код ошибки != 0. Возможно разрядность не x64.");
					}
				}
				catch(Exception ex) {
					Logger.LogError(ex, $"Произошла ошибка при создании бекапа ветки реестра {RegistryKeys[i]} в '{branchBackup64Path}'");
				}
				// ---- x32 (x86)
				var branchBackup32Path = Path.Combine(outputDirectoryPath, $"RegistryBackup{i}_x32.reg");
				Logger.WriteToLog($"Бэкапим ветку реестра {RegistryKeys[i]} в {branchBackup32Path}.");
				try {
					if(!_registryHelper.Export32(RegistryKeys[i], branchBackup32Path)) {
						throw new RegistryBackuperException("Утилита вернула код ошибки != 0. Возможно разрядность не x32(x86).");
					}
				}
				catch(Exception ex) {
					Logger.LogError(ex, $"Произошла ошибка при создании бекапа ветки реестра {RegistryKeys[i]} в '{branchBackup32Path}'");
					continue;
				}
			}
			LogRegistry();
		}

		public void RestoreRegistryFromBackup(string backupDirectoryPath) {
			// Only .reg files at the top level are taken. This call is outside any try, so a
			// missing directory throws to the caller before anything is imported.
			string[] regFilePaths = Directory.GetFiles(backupDirectoryPath, "*.reg");
			for(int i = 0; i < regFilePaths.Length; i++) {
				// The match runs over the full path, directory names included. Files ending in
				// _x32.reg, and any other .reg file without "x64", go to the 32-bit import.
				bool is64Reg = regFilePaths[i].Contains("x64");
				string regFilePath = regFilePaths[i];
				Logger.WriteToLog($"Восстанавливаем ветку реестра из файла {regFilePath}.");
				if(is64Reg) {
					try {
						if(!_registryHelper.Import64(regFilePath)) {
							throw new RegistryBackuperException("Утилита вернула код ошибки != 0. Возможно разрядность не x64.");
						}
					}
					catch(Exception ex) {
						Logger.LogError(ex, $"Произошла ошибка при восстановлении из бекапа ветки реестра из файла '{regFilePath}'.");
						continue;
					}
				}
				// 32bit
				else {
					try {
						if(!_registryHelper.Import32(regFilePath)) {
							throw new RegistryBackuperException("Утилита вернула код ошибки != 0. Возможно разрядность не x32(x86).");
						}
					}
					catch(Exception ex) {
						Logger.LogError(ex, $"Произошла ошибка при восстановлении из бекапа ветки реестра из файла '{regFilePath}'.");
						continue;
					}
				}
			}
		}

		/// <summary>
		/// Records only the value names of each backed-up branch, read in this process's own
		/// registry view, as a check of what was exported.
		/// </summary>
		private void LogRegistry() {
			Logger.WriteToLog("Логируем забэкапленные ветки реестра.");
			var registryLogger = new RegistryLogger();
			registryLogger.LogRegistryHKCUBranch($@"SOFTWARE\{"Brirarel"}");
			registryLogger.LogRegistryHKLMBranch($@"SOFTWARE\{"Brirarel"}");
			registryLogger.LogRegistryHKLMBranch($@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
			registryLogger.LogRegistryHKLMBranch($@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
			registryLogger.LogRegistryHKLMBranch($@"SYSTEM\CurrentControlSet\Services\{"Brirarel"}Server");
		}

		#endregion
	}
}
