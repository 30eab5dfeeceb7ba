using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// Platform dependent constants and functions
/// </summary>
internal class EnvironmentMc : LogService
{
    /// <summary>
    /// Корневой путь системного диска
    /// </summary>
    /// <returns></returns>
    public string GetSystemRootPath()
    {
        return Path.GetPathRoot(System.Environment.SystemDirectory);
    }

    /// <summary>
    /// Имя рабочего модуля
    /// </summary>
    public string WorkerName { get { return "mcupdw"; } }

    /// <summary>
    /// Имя продукта
    /// </summary>
    public string ProductName { get { return AppConstants.ProductName; } }

    /// <summary>
    /// Режим сетевой видеотрансляции
    /// </summary>
    public string NvrModeArgument { get { return "-nvrmode"; } }

    /// <summary>
    /// Имя службы лицензирования hasplms
    /// </summary>
    public string LicenseServiceName { get { return "hasplms"; } }

    /// <summary>
    /// Путь к ffmpeg.exe
    /// </summary>
    public string FfmpegPath { get { return Path.Combine(AppPaths.GetCurrentAppFolder(), "ffmpeg", "bin", "ffmpeg.exe"); } }

    /// <summary>
    /// Абсолютный идентификатор локального канала связи
    /// </summary>
    public string PipePathPrefix { get { return @"\\.\pipe\"; } }

    /// <summary>
    /// Статус локального серверного процесса
    /// </summary>
    /// <param name="portNumber">номер порта по которому проверяется запуск сервера</param>
    /// <returns>
    /// true - запущен, 
    /// false - остановлен или не может быть запущен с указанными параметрами
    /// </returns>
    public bool IsLocalServerRunning(int portNumber)
    {
        try
        {
            using (var mtx = Mutex.OpenExisting(
                string.Format("{0}_{1}", AppConstants.ServerProcessName, portNumber),
                MutexRights.ReadPermissions))
            {
                return true;
            }
        }
        catch (WaitHandleCannotBeOpenedException)
        {
            return false;
        }
    }

    /// <summary>
    /// Получение значения из реестра
    /// </summary>
    /// <param name="keyName"></param>
    /// <param name="valueName"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public object GetRegistryValue(string keyName, string valueName, object defaultValue)
    {
        var val = Registry.GetValue(keyName, valueName, defaultValue);
        return val == null ? null : val.ToString();
    }

    /// <summary>
    /// Путь к пользовательским данным
    /// </summary>
    /// <returns></returns>
    public string GetUserDataPath()
    {
        return RuntimeConfigReader.ReadGcSettings();
    }

    /// <summary>
    /// Именованный мьютекс для всех аккаунтов с правом полного доступа
    /// </summary>
    /// <param name="namedMutex"></param>
    /// <param name="createdNew"></param>
    /// <returns></returns>
    public Mutex CreateSecureMutex(string namedMutex, out bool createdNew)
    {
        var allowEveryoneRule = new MutexAccessRule(
            new SecurityIdentifier(WellKnownSidType.WorldSid, null),
            MutexRights.FullControl, AccessControlType.Allow);
        var securitySettings = new MutexSecurity();
        securitySettings.AddAccessRule(allowEveryoneRule);

        return new System.Threading.Mutex(false, namedMutex, out createdNew, securitySettings);
    }

    /// <summary>
    /// Открытие мутекса для всех аккаунтов с правом полного доступа
    /// </summary>
    /// <param name="namedMutex"></param>
    /// <returns></returns>
    public Mutex OpenAllAccessMutex(string namedMutex)
    {
        var mut = new System.Threading.Mutex(false, namedMutex);

        var allowEveryoneRule = new MutexAccessRule(
            new SecurityIdentifier(WellKnownSidType.WorldSid, null),
            MutexRights.FullControl, AccessControlType.Allow);
        var securitySettings = new MutexSecurity();
        securitySettings.AddAccessRule(allowEveryoneRule);

        mut.SetAccessControl(securitySettings);

        return mut;
    }

    /// <summary>
    /// Создание системного EventWaitHandle
    /// </summary>
    /// <param name="namedEventWaitHandle"></param>
    /// <param name="initialState"></param>
    /// <returns></returns>
    public EventWaitHandle CreateSharedEventHandle(string namedEventWaitHandle, bool initialState)
    {
        bool createdNew;
        var allowEveryoneRule = new EventWaitHandleAccessRule(
            new SecurityIdentifier(WellKnownSidType.WorldSid, null),
            EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize,
            AccessControlType.Allow);
        var securitySettings = new EventWaitHandleSecurity();
        securitySettings.AddAccessRule(allowEveryoneRule);

        var ewh = new EventWaitHandle(initialState,
            EventResetMode.AutoReset,
            namedEventWaitHandle, out createdNew, securitySettings);

        if (!createdNew)
        {
            ewh.Dispose();
            throw new Exception("EventWaitHandleCreator-> CreateWaitHandle");
        }

        return ewh;
    }

    /// <summary>
    /// Создание системного MemoryMappedFile
    /// </summary>
    /// <param name="memoryMappedFileKeyName"></param>
    /// <param name="memoryMappedFileSize"></param>
    /// <returns></returns>
    public MemoryMappedFile CreateSharedMemoryFile(string memoryMappedFileKeyName, int memoryMappedFileSize)
    {
        var mmfSecurity = new MemoryMappedFileSecurity();

        var rule = new AccessRule<MemoryMappedFileRights>(
            new SecurityIdentifier(WellKnownSidType.WorldSid, null),
            MemoryMappedFileRights.ReadWrite, AccessControlType.Allow);

        mmfSecurity.AddAccessRule(rule);
        return MemoryMappedFile.CreateOrOpen(memoryMappedFileKeyName,
            memoryMappedFileSize, MemoryMappedFileAccess.ReadWrite,
            MemoryMappedFileOptions.None, mmfSecurity, HandleInheritability.Inheritable);
    }

    /// <summary>
    /// Создание ProsessStartInfo для локального серверного процесса
    /// </summary>
    /// <param name="processKey">не используется</param>
    /// <param name="commandLine">Аргументы командной строки для запуска</param>
    /// <returns></returns>
    public ProcessStartInfo CreateHiddenProcessStartInfo(string processKey, string commandLine)
    {
        return new ProcessStartInfo()
        {
            FileName = Path.Combine(AppPaths.GetCurrentAppFolder(), AppConstants.ServerProcessName),
            WindowStyle = ProcessWindowStyle.Hidden,
            CreateNoWindow = true,
            UseShellExecute = true,
            Arguments = commandLine
        };
    }

    /// <summary>
    /// Enables unsafe HTTP header parsing for System.Net.
    /// Must be executed once before user starts using the program.
    /// </summary>
    public void EnableUnsafeHeaderParsing()
    {

        try
        {
            //Get the assembly that contains the internal class
            Assembly aNetAssembly = Assembly.GetAssembly(typeof(System.Net.Configuration.SettingsSection));
            if (aNetAssembly != null)
            {
                //Use the assembly in order to get the internal type for the internal class
                Type aSettingsType = aNetAssembly.GetType("System.Net.Configuration.SettingsSectionInternal");
                if (aSettingsType != null)
                {
                    //Use the internal static property to get an instance of the internal settings class.
                    //If the static instance isn't created allready the property will create it for us.
                    object anInstance = aSettingsType.InvokeMember("Section",
                      BindingFlags.Static | BindingFlags.NonPublic |
                      BindingFlags.GetProperty, null, null, new object[] { });

                    if (anInstance != null)
                    {
                        //Locate the private field that controls the unsafe header parsing in the internal class.
                        FieldInfo aUseUnsafeHeaderParsing = aSettingsType.GetField("useUnsafeHeaderParsing",
                         BindingFlags.NonPublic | BindingFlags.Instance);
                        if (aUseUnsafeHeaderParsing != null)
                        {
                            aUseUnsafeHeaderParsing.SetValue(anInstance, true);
                        }
                    }
                }
            }

        }
        catch (Exception ex)
        {
            AppLog.LogException(ex, "");
        }
    }

    /// <summary>
    /// Get size all screens
    /// </summary>
    /// <returns>Width&amp;Height</returns>
    public IEnumerable<double[]> GetScreenSizes()
    {
        var screens = new List<double[]>();

        foreach (var screen in Screen.AllScreens)
        {
            double[] size = { screen.Bounds.Width, screen.Bounds.Height };
            screens.Add(size);
        }

        return screens;
    }
}
