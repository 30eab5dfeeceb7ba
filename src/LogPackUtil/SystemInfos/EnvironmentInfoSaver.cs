/*
 * Writes the .NET Framework 4 Release registry value as one line to environmentInfo.txt in the
 * given folder, and logs any failure instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Gardalor.Util;
using CommonTools.RegistryKey;
using Microsoft.Win32;

namespace LogPackUtil.SystemInfos
{
    class EnvironmentInfoSaver
    {
        public void SaveInfo (string savingDirPath)
        {
            try
            {
                var netFrameworkVersion = GetNetFrameworkVersion();
                var infoList = new List<string>
                {
                    $"Net Framework version: {netFrameworkVersion}",
                };

                File.WriteAllLines(Path.Combine(savingDirPath, "environmentInfo.txt"), infoList, System.Text.Encoding.UTF8);
            }
            catch (Exception e)
            {
                e.LogHandled("Error occured while exporting environment info(ACB99183-09F5-44E5-8176-B9D328C3CC188)");
            }
        }

        private string GetNetFrameworkVersion()
        {
            // The key path comes from RegistryKeyLocator and is opened under HKEY_LOCAL_MACHINE.
            var locationInRegistry = RegistryKeyLocator.GetLocation("Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\", RegistryKeyLocation.UninstallKey);
            using (var registryKey = Registry.LocalMachine.OpenSubKey(locationInRegistry))
            {
                try
                {
                    // A missing key or a missing Release value makes this throw a
                    // NullReferenceException, which the catch turns into "undefined"; the raw
                    // Release number is returned, not a version name.
                    return registryKey.GetValue("Release").ToString();
                }
                catch (Exception)
                {
                    //Error occured while attempting to get key
                }
            }

            return "undefined";
        }
    }
}
