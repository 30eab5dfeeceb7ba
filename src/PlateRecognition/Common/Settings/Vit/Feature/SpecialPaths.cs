/*
 * Resolves the SDK install root once, when the class is first used, and builds the module folders
 * and config file paths from it. The root comes from the machine registry, read in the view that
 * matches the process bitness, or else from a folder under Program Files. The types-for-docs path
 * is set along the way as a side effect. The version check compares the trimmed text of the SDK
 * version file with the required version, and GetModuleFolder maps a vendor ID to one of the two
 * module folders.
 */
using Microsoft.Win32;
using System;
using System.IO;

namespace PlateRecognition.Common.Settings.Vit.Feature
{
    public class SpecialPaths
    {
        // версия SDK, с которой работает эта версия движка
        public static readonly string RequiredSdkVersion = "2.5.20";
        // пути к конфигурационным файлам
        public static readonly string FeaturesFilePath;
        public static readonly string OldFeaturesFilePath;
        public static readonly string DynamicParamsFilePath;
        public static readonly string SdkVersionFilePath;
        public static readonly string TemplatesMapFilePath;
        // пути к папкам
        public static readonly string ModulesFolderPath;
        public static readonly string AaotbFolderPath;
        public static readonly string EoawtFolderPath;
        /// <summary>
        /// Not readonly, because it is assigned inside ConstructAutoSdkPath rather than in the
        /// constructor; it stays null if the registry access throws before that assignment.
        /// </summary>
        public static string TypesForDocsFolderPath;
        // пути к файлам лицензирования
        public static readonly string[] ProtectionModulesFileNames = new string[]
        {
            "VodiHASP.dll",
            "VodiHASP-1.dll",
            "VodiHASP-1_0.dll",
            "VodiHASP-1_0_0.dll",
            "VodiHASP-1_0_0.dll.manifest"
        };

        /// <summary>
        /// Runs once before first use, and every path depends on the root it gets first. If the
        /// lookup failed and returned an empty root, the paths come out relative, for example
        /// ModulesFolderPath becomes "modules\\".
        /// </summary>
        static SpecialPaths()
        {
            var autoSdkPath = ConstructAutoSdkPath();
            PlateRecognitionCommon.Logger.LogInfo($"AutoSdkPath:{autoSdkPath}");
            ModulesFolderPath = Path.Combine(autoSdkPath, SpecialConstants.VitModulesFolderName + "\\");
            AaotbFolderPath = Path.Combine(ModulesFolderPath, SpecialConstants.AaotbFolderName + "\\");
            EoawtFolderPath = Path.Combine(ModulesFolderPath, SpecialConstants.EoawtFolderName + "\\");
            // конфигурационные файлы
            var configFolder = Path.Combine(autoSdkPath, SpecialConstants.CfgFolderName + "\\");
            FeaturesFilePath = Path.Combine(configFolder, SpecialConstants.FeaturesFileName);
            OldFeaturesFilePath = Path.Combine(configFolder, SpecialConstants.OldFeaturesFileName);
            DynamicParamsFilePath = Path.Combine(configFolder, SpecialConstants.DynamicParamsFileName);
            SdkVersionFilePath = Path.Combine(configFolder, SpecialConstants.SdkVersionFileName);
            TemplatesMapFilePath = Path.Combine(configFolder, SpecialConstants.TemplatesMapFileName);
        }

        /// <summary>
        /// Returns the file text as read, with no trimming; the version compare trims it.
        /// </summary>
        public static string GetInstalledSdkVersion()
        {
            // A missing file gives an empty string, which IsInstalledSdkVersionActual treats as
            // out of date.
            if (!File.Exists(SdkVersionFilePath))
            {
                return string.Empty;
            }
            var versionFromFile = File.ReadAllText(SdkVersionFilePath);
            return versionFromFile;
        }

        public static bool IsInstalledSdkVersionActual()
        {
            var installedVersion = GetInstalledSdkVersion();
            if (string.IsNullOrEmpty(installedVersion))
            {
                return false;
            }
            // Trimming drops surrounding whitespace, so a file containing "2.5.20\r\n" still
            // matches; case is ignored.
            return string.Equals(installedVersion.Trim(), RequiredSdkVersion, StringComparison.InvariantCultureIgnoreCase);
        }
        private static string ConstructAutoSdkPath()
        {
            var sysSdkPath = string.Empty;
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), SpecialConstants.AutoSdkFolderName + "\\");
            RegistryKey localMachineX64View = null;
            RegistryKey result = null;
            try
            {
                // A 32-bit process opens the 32-bit registry view, and a 64-bit process opens the
                // 64-bit view.
                localMachineX64View = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Registry32);
                if ((result = localMachineX64View.OpenSubKey("SOFTWARE\\Brirarel\\BrirarelAuto\\", false)) != null)
                {
                    // GetValue returns the fallback path when the Path value is absent; a value
                    // that is not a string makes the cast throw, which the catch handles.
                    sysSdkPath = (string)result.GetValue("Path", path);
                    PlateRecognitionCommon.Logger.LogInfo("SDK Path: " + sysSdkPath);
                }
                else
                {
                    sysSdkPath = path;
                }
                TypesForDocsFolderPath = Path.Combine(sysSdkPath, SpecialConstants.TypeForDocsFolderName);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the method returns whatever sysSdkPath
                // held at that point, possibly empty.
                PlateRecognitionCommon.Logger.LogException(ex, "opjkopopjop");
            }
            finally
            {
                // Both keys are closed in finally, so their handles are released on both success
                // and failure.
                if (result != null)
                {
                    result.Close();
                    result.Dispose();
                }
                if (localMachineX64View != null)
                {
                    localMachineX64View.Close();
                    localMachineX64View.Dispose();
                }
            }
            return sysSdkPath;
        }

        public static string GetModuleFolder(string haspVendor)
        {
            switch (haspVendor)
            {
                case SpecialConstants.VitHaspVendorEoawtId:
                    return EoawtFolderPath;
                case SpecialConstants.VitHaspVendorAaotbId:
                    return AaotbFolderPath;
            }
            // Any other ID, including null, matches no case and throws instead of returning a
            // path.
            throw new CarException($"Get module patch, Hasp Key Unknown vendor: {haspVendor}");
        }
    }
}
