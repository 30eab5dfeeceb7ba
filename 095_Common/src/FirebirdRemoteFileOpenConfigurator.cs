/*
 * Makes sure the local Firebird server's firebird.conf has RemoteFileOpenAbility enabled and has
 * no UTF-8 byte order mark. The worker finds the install folder through the uninstall registry
 * entries and stores the config path. When a check fails it stops the Firebird service, rewrites
 * the file and starts the service again. The static fields are shared state: _configPath must be
 * set before ReadConfigLines runs, and _firebirdService before StartService or StopService. All
 * work runs on a background thread that the caller waits on for at most 90 seconds.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.ServiceProcess;
using Microsoft.Win32;

internal static class FirebirdRemoteFileOpenConfigurator
{
    private const string FirebirdConfigFileName = "firebird.conf";
    private const string RemoteFileOpenEnabledPattern = @"^(\s)*RemoteFileOpenAbility(\s)*=(\s)*1";
    private const string RemoteFileOpenKeyPattern = @"^(?:#)?(\s)*RemoteFileOpenAbility(\s)*=";
    private const string RemoteFileOpenEnabledLine = @"RemoteFileOpenAbility = 1";
    private const string FirebirdServiceName = "FirebirdServerDefaultInstance";
    private const string FirebirdDisplayNamePart = "Firebird";
    private const string DisplayNameValue = "DisplayName";
    private const string InstallPathValue = "Inno Setup: App Path";

    private const int ServiceTimeoutMs = 30000;

    private static ServiceController _firebirdService;
    private static string _configPath;

    private static readonly string UninstallKeyPath =
        RegistryAccess.GetKeyPath(
            CommonTools.RegistryKey.RegistryKeyLocation.Local64Uninstall,
            CommonTools.RegistryKey.RegistryWowVersion.SameAsOS);

    private static readonly string UninstallKeyPathWow32 =
        RegistryAccess.GetKeyPath(
            CommonTools.RegistryKey.RegistryKeyLocation.Local64Uninstall,
            CommonTools.RegistryKey.RegistryWowVersion.Wow32);


    /// <summary>
    /// Any exception in the worker is logged and swallowed. If Join times out, only a message is
    /// logged and the method returns while the thread keeps running; as a background thread it does
    /// not keep the process alive.
    /// </summary>
    public static void RunConfigurationFixInThread()
    {
        //Пытаемся не описываться при остановке службы Firebird на больших базах данных
        var thread = new Thread(() =>
        {
            try
            {
                var serverIstallPath = GetServerInstallPath();
                if (string.IsNullOrEmpty(serverIstallPath))
                {
                    return;
                }

                _configPath = Path.Combine(serverIstallPath, FirebirdConfigFileName);

                if (!File.Exists(_configPath))
                {
                    AppLog.GetLogger("ArchiveActions").LogInfo("Файл конфигурации СУБД: " + _configPath + " не найден!");
                    return;
                }
                // A BOM alone triggers a rewrite, even when the setting is already enabled.
                if (ConfigNeedsFixing() || HasUtf8Bom(_configPath))
                {
                    FixConfiguration();
                }
            }
            catch (Exception e)
            {
                AppLog.LogException(e, "DbNetworkAvailabilityHelper.ActivateDbNetworkAvailability");
            }
        }) { IsBackground = true };
        thread.Start();
        if (!thread.Join(90000))
        {
            AppLog.GetLogger("ArchiveActions").LogInfo("Не дождались завершения потока! DbNetworkAvailabilityHelper.ActivateDbNetworkAvailability");
        }
    }

    /// <summary>
    /// StreamReader detects and drops a leading BOM, so the first line is matched without it.
    /// Splitting on Environment.NewLine means a file with other line endings comes back as fewer,
    /// longer lines.
    /// </summary>
    private static string[] ReadConfigLines()
    {
        using (var reader = new StreamReader(_configPath))
        {
            return reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }
    }

    private static bool HasUtf8Bom(string configPath)
    {
        // BOM = 0xEF 0xBB 0xBF
        var bom = new byte[4];
        // Reads up to four bytes but compares only three; a file shorter than three bytes leaves
        // the unread buffer entries at zero and gives false.
        using (var file = new FileStream(configPath, FileMode.Open, FileAccess.Read))
        {
            file.Read(bom, 0, 4);
        }
        return (bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf);
    }

    /// <summary>
    /// If the service cannot be found, nothing is changed and only a message is logged. The finally
    /// block tries the restart even if stopping or editing throws.
    /// </summary>
    private static void FixConfiguration()
    {
        AppLog.GetLogger("ArchiveActions").LogInfo("Необходимо внести изменения в файл конфигурации СУБД.");

        _firebirdService = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == FirebirdServiceName);
        if (_firebirdService == null)
        {
            // Если не можем найти службу firebird
            AppLog.GetLogger("ArchiveActions").LogInfo("Не могу найти службу СУБД!: " + FirebirdServiceName);
            return;
        }

        try
        {
            StopService(ServiceTimeoutMs);
            EnableRemoteFileOpen();
        }
        finally
        {
            StartService(ServiceTimeoutMs);
        }
    }

    /// <summary>
    /// With no key line at all, commented or not, the enabled line is appended at the end of the
    /// file. Otherwise every key line, commented ones included, is replaced and the whole file is
    /// rewritten without BOM, so #RemoteFileOpenAbility = 0 becomes RemoteFileOpenAbility = 1.
    /// </summary>
    private static void EnableRemoteFileOpen()
    {
        var lines = ReadConfigLines();

        //Если строки RemoteFileOpenAbility не существует - добавляем ее.
        if (!lines.Any(line => Regex.IsMatch(line, RemoteFileOpenKeyPattern)))
        {
            File.AppendAllLines(_configPath, new[] { RemoteFileOpenEnabledLine }, new UTF8Encoding(false));
            return;
        }

        //Если есть - изменяем состояние на "включено".
        for (var i = 0; i < lines.Length; i++)
        {
            if (Regex.IsMatch(lines[i], RemoteFileOpenKeyPattern))
            {
                lines[i] = RemoteFileOpenEnabledLine;
            }
        }
        File.WriteAllLines(_configPath, lines, new UTF8Encoding(false));
    }

    /// <summary>
    /// m counts uncommented lines setting the key to 1, where only the start of the line is
    /// checked. c counts all key lines, including ones starting with #. A lone
    /// #RemoteFileOpenAbility = 0 gives m=0, c=1, so the fix is needed. A lone
    /// RemoteFileOpenAbility = 1 gives m=1, c=1, so it is not.
    /// </summary>
    private static bool ConfigNeedsFixing()
    {
        var lines = ReadConfigLines();
        var m = lines.Count(line => Regex.IsMatch(line, RemoteFileOpenEnabledPattern));
        var c = lines.Count(line => Regex.IsMatch(line, RemoteFileOpenKeyPattern));
        return m != c || m == 0;
    }

    /// <summary>
    /// Start is skipped if the service is already starting. WaitForStatus throws
    /// System.ServiceProcess.TimeoutException if Running is not reached within ms milliseconds.
    /// </summary>
    private static void StartService(int ms)
    {
        if (_firebirdService.Status != ServiceControllerStatus.StartPending)
        {
            _firebirdService.Start();
        }
        _firebirdService.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(ms));
    }

    /// <summary>
    /// Stop is requested only when the service is neither stopping nor stopped, and the wait for
    /// Stopped is bounded by ms the same way.
    /// </summary>
    private static void StopService(int ms)
    {
        if (_firebirdService.Status != ServiceControllerStatus.StopPending && _firebirdService.Status != ServiceControllerStatus.Stopped)
        {
            _firebirdService.Stop();
        }
        _firebirdService.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(ms));
    }

    /// <summary>
    /// Checks the uninstall key in the OS-native view first and then, on a 64-bit OS only, the
    /// 32-bit view; an empty string means Firebird was not found.
    /// </summary>
    private static string GetServerInstallPath()
    {
        var result = FindInstallPathInUninstallKey(UninstallKeyPath);
        if (string.IsNullOrEmpty(result) && Environment.Is64BitOperatingSystem)
        {
            result = FindInstallPathInUninstallKey(UninstallKeyPathWow32);
        }
        return result;
    }

    /// <summary>
    /// Returns the App Path of the first subkey, in enumeration order, whose DisplayName contains
    /// Firebird (case-sensitive) and has a non-empty path. A missing key or no match gives an empty
    /// string, never null.
    /// </summary>
    private static string FindInstallPathInUninstallKey(string subKey)
    {
        using (var uninstallKey = Registry.LocalMachine.OpenSubKey(subKey))
        {
            if (uninstallKey == null)
            {
                return string.Empty;
            }

            foreach (var key in uninstallKey.GetSubKeyNames())
            {
                using (var productKey = uninstallKey.OpenSubKey(key))
                {
                    if (productKey == null)
                    {
                        continue;
                    }
                    var displayName = productKey.GetValue(DisplayNameValue) as string;
                    if (string.IsNullOrEmpty(displayName))
                    {
                        continue;
                    }
                    if (!displayName.Contains(FirebirdDisplayNamePart))
                    {
                        continue;
                    }

                    var installPath = productKey.GetValue(InstallPathValue) as string;
                    if (string.IsNullOrEmpty(installPath))
                    {
                        continue;
                    }
                    return installPath;
                }
            }
            return string.Empty;
        }
    }
}
