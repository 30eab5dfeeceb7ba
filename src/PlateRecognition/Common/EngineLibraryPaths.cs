/*
 * Finds where the engine libraries and the plugin configuration folder live, and caches the
 * answers in static fields. The engine folder is the Path value of a local-machine registry key,
 * with a fixed folder under Program Files as the fallback. EngineModulesPath appends the modules
 * folder to that path. CheckEngineLibraryExists computes its answer once and then returns the
 * stored result, so later changes on disk or in the registry are not seen while the process runs.
 * EngineConfigurationPath creates its folder on first access.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace PlateRecognition.Common
{
    /// <summary>
    /// Предоставляет информацию о внешних библиотеках, необходимых для работы плагина.<br/>
    /// Путь к библиотекам записывается в реестр при установке SDK макскопа!
    /// </summary>
    public static class EngineLibraryPaths
    {
        private const string MacroscopAutoFolderName = "MacroscopAuto";
        private const string ModulesFolderName = "modules";
        private const string PluginName = "AutoVPRS";

        private static string _configPath = string.Empty;
        /// <summary>
        /// Null until first read. IsModuleInstalled assigns it on every return, using the default
        /// path when the key is absent or unreadable.
        /// </summary>
        private static string _engineSystemPath;
        private static bool? _isModuleExist;

        /// <summary>
        /// Путь к файлам lib_auto.
        /// </summary>
        public static string EngineSystemPath
        {
            get
            {
                if (_engineSystemPath != null)
                    return _engineSystemPath;

                // The boolean result is discarded here. Only the resolved path is kept, whether it
                // came from the registry or the default.
                IsModuleInstalled(out _engineSystemPath);

                return _engineSystemPath;
            }
        }

        /// <summary>
        /// Путь к папке modules.
        /// База распознавателей автомобильных номеров.
        /// </summary>
        public static string EngineModulesPath => Path.Combine(EngineSystemPath, ModulesFolderName);

        /// <summary>
        /// Путь к папке конфигурации плагина.
        /// </summary>
        public static string EngineConfigurationPath
        {
            get
            {
                if (_configPath != string.Empty)
                    return _configPath;

                _configPath = Path.Combine(PlateRecognitionCommon.AppInfo.CommonApplicationConfigPath, PluginName);
                if (!Directory.Exists(_configPath))
                    Directory.CreateDirectory(_configPath);

                return _configPath;
            }
        }

        /// <summary>
        /// Найден ли модуль распознавания номеров MacroscopAuto.
        /// </summary>
        public static bool CheckEngineLibraryExists()
        {
            if (_isModuleExist != null)
                return _isModuleExist.Value;

            // Runs the registry lookup again and overwrites _engineSystemPath, even if the
            // EngineSystemPath getter has already filled it.
            var isInstalled = IsModuleInstalled(out _engineSystemPath);

            // All three conditions must hold. For example, a Program Files folder that has its
            // modules subfolder but no registry key still gives false. EngineSystemPath returns
            // the path that was just set.
            var isExists = Directory.Exists(EngineSystemPath) && Directory.Exists(EngineModulesPath) && isInstalled;

            _isModuleExist = isExists;
            return isExists;
        }

        /// <summary>
        /// Устанавливался ли MacroscopAutoSDK.
        /// </summary>
        private static bool IsModuleInstalled(out string engineSystemPath)
        {
            var defaultPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                MacroscopAutoFolderName);
            // Assigned before the try block, so the out value holds a usable path after every
            // outcome inside it, including a caught exception.
            engineSystemPath = defaultPath;

            RegistryKey baseRegKey = null;
            RegistryKey regKey = null;

            // Picks the registry view that matches the process bitness, so a 32-bit process and a
            // 64-bit process read different views.
            var registryView = Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Registry32;
            const CommonTools.RegistryKey.RegistryKeyLocation registryKeyLocation = CommonTools.RegistryKey.RegistryKeyLocation.Info;
            const CommonTools.RegistryKey.RegistryKeyLocationMode registryKeyLocationMode = CommonTools.RegistryKey.RegistryKeyLocationMode.Id;

            var result = false;

            try
            {
                baseRegKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, registryView);
                var path = RegistryPathHelper.AddKeyToRegistryId(@"Auto\", registryKeyLocation, registryKeyLocationMode);
                regKey = baseRegKey.OpenSubKey(path);

                // A missing key is not an error. OpenSubKey returns null, and the method returns
                // false with the default path.
                if (regKey != null)
                {
                    // A missing Path value gives the default. A value of another type makes the
                    // cast throw, which is caught while result is still false and the path is
                    // still the default.
                    engineSystemPath = (string) regKey.GetValue("Path", defaultPath);
                    PlateRecognitionCommon.Logger.LogInfo($"SDK Path: {engineSystemPath}");
                    result = true;
                }
                else
                {
                    engineSystemPath = defaultPath;
                }
            }
            catch (Exception exception)
            {
                // Exceptions are logged and not rethrown, so callers see only a false result.
                PlateRecognitionCommon.Logger.LogException(exception, $"Ошибка при поиске пути модуля автономеров: {engineSystemPath}");
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                    regKey.Dispose();
                }
                if (baseRegKey != null)
                {
                    baseRegKey.Close();
                    baseRegKey.Dispose();
                }
            }

            return result;
        }
    }
}
