/*
 * Collects the DisplayName of each app registered under the uninstall keys of the local machine
 * and the current user. It sorts the names and writes them one per line to installedApps.txt in
 * the given folder. On 64-bit Windows it reads the 64-bit key, the 32-bit key and the current
 * user's key; otherwise it reads the local machine and current user keys in the default view. Any
 * failure is logged and not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Gardalor.Util;
using CommonTools.RegistryKey;
using Microsoft.Win32;

namespace LogPackUtil.SystemInfos
{
    class InstalledAppsInfoSaver
    {
        public void SaveInfo(string savingDirPath)
        {
            try
            {
                var allInstalledAppsInfo = new List<string>();
                if (Environment.Is64BitOperatingSystem)
                {
                    var uninstallKey = RegistryKeyLocator.GetLocation(RegistryKeyLocation.UninstallKey,
                        RegistryWowVersion.Version64);
                    var uninstallKeyFromWow64 = RegistryKeyLocator.GetLocation(RegistryKeyLocation.UninstallKey,
                        RegistryWowVersion.Version32);

                    // Both local machine reads use the 64-bit view, so each path from the locator
                    // is opened as written, without registry redirection.
                    var x64list = GetAppDisplayNameIntoList(uninstallKey, RegistryHive.LocalMachine,
                        RegistryView.Registry64);
                    var x32list = GetAppDisplayNameIntoList(uninstallKeyFromWow64, RegistryHive.LocalMachine,
                        RegistryView.Registry64);
                    var currentUsers = GetAppDisplayNameIntoList(uninstallKey, RegistryHive.CurrentUser,
                        RegistryView.Registry64);

                    allInstalledAppsInfo.AddRange(x64list);
                    allInstalledAppsInfo.AddRange(x32list);
                    allInstalledAppsInfo.AddRange(currentUsers);
                }
                else
                {
                    var uninstallKey = RegistryKeyLocator.GetLocation(RegistryKeyLocation.UninstallKey,
                        RegistryWowVersion.Version64);
                    var localMachine =
                        GetAppDisplayNameIntoList(uninstallKey, RegistryHive.LocalMachine, RegistryView.Default);
                    var currentUsers =
                        GetAppDisplayNameIntoList(uninstallKey, RegistryHive.CurrentUser, RegistryView.Default);

                    allInstalledAppsInfo.AddRange(localMachine);
                    allInstalledAppsInfo.AddRange(currentUsers);
                }

                // Duplicates are removed only within each list, so a name found under two keys
                // appears twice; Sort uses the default culture-sensitive string comparison.
                allInstalledAppsInfo.Sort();
                File.WriteAllLines(Path.Combine(savingDirPath, "installedApps.txt"), allInstalledAppsInfo, System.Text.Encoding.UTF8);
            }
            catch (Exception e)
            {
                e.LogHandled("Error occured while exporting installed apps list(6AFE760F-5D2A-4E45-B7B8-9DAE4783D0F8)");
            }
        }

        private List<string> GetAppDisplayNameIntoList(string uninstallKey, RegistryHive registryHive,
            RegistryView registryView)
        {
            var appDisplayNames = new List<string>();
            // Removes the hive's enum name, such as LocalMachine, from the path so the rest can be
            // opened under the base key; a path without that name is used unchanged.
            var uninstallKeyLocationInRegistry = uninstallKey.Replace(registryHive.ToString(), "");
            using (var key = RegistryKey.OpenBaseKey(registryHive, registryView)
                .OpenSubKey(uninstallKeyLocationInRegistry))
            {
                // A missing uninstall key gives an empty list instead of an error.
                if (key == null)
                {
                    return appDisplayNames;
                }
                foreach (var subkeyName in key.GetSubKeyNames())
                {
                    using (var subkey = key.OpenSubKey(subkeyName))
                    {
                        try
                        {
                            // A subkey without DisplayName makes GetValue return null and ToString
                            // throw, so the catch below skips it; a subkey that can't be opened is
                            // skipped the same way.
                            var appDisplayName = subkey.GetValue("DisplayName").ToString();
                            if (!appDisplayNames.Contains(appDisplayName))
                            {
                                appDisplayNames.Add(appDisplayName);
                            }
                        }
                        catch (Exception) //Apps with undefined names
                        {
                        }
                    }
                }
            }
            return appDisplayNames;
        }
    }
}
