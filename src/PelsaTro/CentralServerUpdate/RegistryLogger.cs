/*
 * Writes the value names of one registry key under HKCU or HKLM to the log. Each call logs a
 * header line, then "Null" if the key is missing, "Empty" if it has no values, or one line per
 * value name. Any error is logged and not thrown.
 */
namespace PelsaTro.CentralServerUpdate {
	using Microsoft.Win32;
	using System;
	using UpdaterCommon;

	internal class RegistryLogger {
		public void LogRegistryHKCUBranch(string registryBranch) {
			Logger.WriteToLog($"Ветка реестра HKCU {registryBranch}:");
			try {
				// Opens the key read-only in the process's default view. On 64-bit Windows, a
				// 32-bit process therefore sees redirected HKLM\SOFTWARE paths.
				using var key = Registry.CurrentUser.OpenSubKey(registryBranch);
				if(key == null) {
					Logger.WriteToLog("Null");
					return;
				}
				// Only value names at this level are logged: no data and no subkeys.
				var keyValueNames = key.GetValueNames();
				if(keyValueNames.Length == 0) {
					Logger.WriteToLog("Empty");
					return;
				}
				foreach(var valName in keyValueNames) {
					Logger.WriteToLog($"{valName}");
				}
			}
			catch(Exception ex) {
				Logger.LogError(ex, "Ошибка при чтении ветки реестра.");
			}
		}

		public void LogRegistryHKLMBranch(string registryBranch) {
			Logger.WriteToLog($"Ветка реестра HKLM {registryBranch}:");
			try {
				using var key = Registry.LocalMachine.OpenSubKey(registryBranch);
				if(key == null) {
					Logger.WriteToLog("Null");
					return;
				}
				var keyValueNames = key.GetValueNames();
				if(keyValueNames.Length == 0) {
					Logger.WriteToLog("Empty");
					return;
				}
				foreach(var valName in keyValueNames) {
					Logger.WriteToLog($"{valName}");
				}
			}
			catch(Exception ex) {
				Logger.LogError(ex, "Ошибка при чтении ветки реестра.");
			}
		}
	}
}
