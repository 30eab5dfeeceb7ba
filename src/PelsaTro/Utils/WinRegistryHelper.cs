using System;
using System.IO;
using Microsoft.Win32;
using UpdaterCommon;

namespace PelsaTro.Utils
{
    class WinRegistryHelper
    {
        private readonly IProcessService _processService;
        private static string RegExUtilPath => Path.Combine(Environment.SystemDirectory, "reg.exe");

        public WinRegistryHelper (IProcessService processService)
        {
            _processService = processService;
        }

        /// <summary>
        /// Метод проверки параметра ветки реестра
        /// </summary>
        /// <param name="baseKey">Раздел реестра</param>
        /// <param name="subKeyPath">Путь к ветке</param>
        /// <param name="valueVariableName">Проверяемый параметр</param>
        private static string ReadRegValue(RegistryKey baseKey, string subKeyPath, string valueVariableName)
        {
            // Opens the key read-only. A missing key, a missing value or an empty value all give
            // null.
            using (var sKey = baseKey.OpenSubKey(subKeyPath, false))
            {
                if (sKey == null)
                    return null;

                string value = sKey.GetValue(valueVariableName)?.ToString();

                if (String.IsNullOrEmpty(value))
                    return null;

                // Values are returned lower-cased, so paths and strings read through this helper
                // never keep their original casing.
                return value.ToLower();
            }
        }

        /// <summary>
        /// Возвращает указанный параметр HKLM, если его нет, то возвращает null
        /// </summary>
        public static string ReadRegHklmValue(string subKey, string valueVariableName)
        {
            return ReadRegKeyValue(RegistryHive.LocalMachine, subKey, valueVariableName);
        }

        /// <summary>
        /// Возвращает указанный параметр HKCU, если его нет, то возвращает null
        /// </summary>
        /// <param name="subKey"></param>
        /// <param name="valueVariableName"></param>
        /// <returns></returns>
        public static string ReadHkcuValue(string subKey, string valueVariableName)
        {
            return ReadRegKeyValue(RegistryHive.CurrentUser, subKey, valueVariableName);
        }

        /// <summary>
        /// Возвращает указанный параметр реестра, если его нет, то возвращает null,
        /// можно явно указать для какой архитектуры (x32/x64) запрашиваем ветку из реестра
        /// (полезно для получения реестра из 32-битного приложения, запущенного в x64-битной системе)
        /// </summary>
        private static string ReadRegKeyValue(RegistryHive registryPartKey, string subKey, string valueVariableName, RegistryView registryView = RegistryView.Default)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(registryPartKey, registryView))
            {
                return ReadRegValue(baseKey, subKey, valueVariableName);
            }
        }

        /// <summary>
        /// возвращает существующий или создает новый путь реестра
        /// </summary>
        private static RegistryKey OpenOrCreateSubKey(RegistryHive registryPartKey, string subKeyName, RegistryView registryView = RegistryView.Default)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(registryPartKey, registryView))
            {
                // The base key is disposed when this returns, but the subkey returned from it
                // remains valid and the caller must dispose it.
                return baseKey.OpenSubKey(subKeyName, true) ?? baseKey.CreateSubKey(subKeyName);
            }
        }

        /// <summary>
        /// Записывает указанный параметр в Hklm32
        /// </summary>
        public static void WriteHklm32RegKeyValue(string subKey, string valueVariableName, string value)
        {
            using (var key = OpenOrCreateSubKey(RegistryHive.LocalMachine, subKey, RegistryView.Registry32))
            {
                key.SetValue(valueVariableName, value);
            }
        }
        /// <summary>
        /// Возвращает указанный параметр HKLM, если его нет, то возвращает null
        /// </summary>
        public static string ReadRegHklm64Value(string subKey, string valueVariableName)
        {
            return ReadRegKeyValue(RegistryHive.LocalMachine, subKey, valueVariableName, RegistryView.Registry64);
        }

        /// <summary>
        /// Заключает аргумент командной строки в кавычки, удаляя кавычки внутри него
        /// </summary>
        private static string Quote(string value)
        {
            // Embedded quotes are removed rather than escaped, so a value containing quotes is
            // passed to reg.exe changed.
            return "\"" + value?.Replace("\"", string.Empty) + "\"";
        }

        /// <summary>
        /// Экспортирует ветку реестра в файл (32-битное представление реестра) с помощью reg.exe
        /// </summary>
        /// <param name="regName"></param>
        /// <param name="exportFilePath"></param>
        /// <returns></returns>
        public bool Export32(string regName, string exportFilePath)
        {
            try
            {
                // The /reg:32 switch makes reg.exe use the 32-bit view no matter what the bitness
                // of this process is. Launch failures are rethrown with the original exception as
                // the inner exception.
                return _processService.LaunchManagedProgram(RegExUtilPath, $"export {Quote(regName)} {Quote(exportFilePath)} /reg:32", true);
            }
            catch (Exception exp)
            {
                throw new Exception("Не удалось запустить regex x32 для экспорта ветки реестра.", exp);
            }
        }

        public bool Export64(string regName, string exportFilePath)
        {
            try
            {
                return _processService.LaunchManagedProgram(RegExUtilPath, $"export {Quote(regName)} {Quote(exportFilePath)} /reg:64", true);
            }
            catch (Exception exp)
            {
                throw new Exception("Не удалось запустить regex x64 для экспорта ветки реестра.", exp);
            }
        }

        public bool Import32(string importFilePath)
        {
            try
            {
                return _processService.LaunchManagedProgram(RegExUtilPath, $"import {Quote(importFilePath)} /reg:32", true);
            }
            catch (Exception exp)
            {
                throw new Exception("Не удалось запустить regex x32 для импорта ветки реестра.", exp);
            }
        }

        public bool Import64(string importFilePath)
        {
            try
            {
                return _processService.LaunchManagedProgram(RegExUtilPath, $"import {Quote(importFilePath)} /reg:64", true);
            }
            catch (Exception exp)
            {
                throw new Exception("Не удалось запустить regex x64 для импорта ветки реестра.", exp);
            }
        }

    }
}
