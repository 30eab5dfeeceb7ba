using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Basic.Device.Discovery;

public partial class BonjourFinder : FinderBase
{
    public override string GetName() => "BonjourFinder";

    public override void StartSearch()
    {
        if (!HasNetworkConnection()) return;

        // The architecture folder name must match the bitness of this process, since a 32-bit
        // process cannot load a 64-bit native library and the reverse also fails.
        var architecture = System.Environment.Is64BitProcess ? "x64" : "x86";
        var assembly = System.Reflection.Assembly.GetExecutingAssembly();
        var path = IpDevicesCommon.GetAssemblyDirectory(assembly);

        // The current directory is switched to the native folder so the Bonjour library can
        // resolve its own dependencies from there; the finally block always restores it, even on
        // early return or throw.
        var old = Directory.GetCurrentDirectory();
        try
        {
            Directory.SetCurrentDirectory(Path.Combine(path, $"Externals\\{architecture}"));

            _sTYvaLVJS7LUqWSqLq8MWvgqSOG = Path.Combine(IpDevicesCommon.GetAssemblyDirectory(assembly), $"Externals\\{architecture}\\{_F3rlX47cnVFWjqEGD2oj5suAm6W}.exe");
            var depLoader = new DependenceLoader(assembly);
            _CuaEyS9n8PalVhLZGn8CFLNaiBh = depLoader.Load($"Externals\\{architecture}\\BonjourLib.dll");
            if (!_CuaEyS9n8PalVhLZGn8CFLNaiBh)
            {
                LogFacade.LogErrorMessage($"Не удалось загрузить Bonjour{architecture}.dll");
                return;
            }

            // The delegate is kept in a field so the garbage collector cannot reclaim it while
            // native code still holds the callback pointer.
            _63FskLjhLY2cSQWpodzsgDvPlYH = new BonjourNative.ServiceRegisterCallback(AddDevice);
            _NrPPBd7C5vqZEY1n3LIaOwM6RP4 = BonjourNative._2MXY3EZTtzVlu45FNOc9fEIPotB(_63FskLjhLY2cSQWpodzsgDvPlYH);

            // A zero handle means native setup failed; the search quietly stays off and StopSearch
            // then skips the native teardown.
            if (_NrPPBd7C5vqZEY1n3LIaOwM6RP4 == IntPtr.Zero) return;

            // The responder is started only when no process with this name is already running, so
            // an existing instance is reused rather than duplicated.
            var processes = Process.GetProcessesByName(_F3rlX47cnVFWjqEGD2oj5suAm6W);
            if (processes.Length == 0)
            {
                if (!File.Exists(_sTYvaLVJS7LUqWSqLq8MWvgqSOG))
                    throw new DiscoveryException("Не возможно запустить автопоиск Bonjour. Файл mDNSResponder.exe не найден. {0DF8CE73-5F6C-4CBB-B142-9139E7607F49}");
                StartResponderProcess(_sTYvaLVJS7LUqWSqLq8MWvgqSOG);
            }

            // Уничтожаем связанный с процессом поиска дескриптор, но не убиваем сам процесс
            foreach (var process in processes)
                process.Dispose();

            // This flag records whether the native search actually started; StopSearch only asks
            // the native side to stop when it is true.
            _ynpyhyhJLVEBqk4aH8PuYDKwrpD = BonjourNative._9BQw6VeSSb1XBQ5Zvf1f9xFD2BB(_NrPPBd7C5vqZEY1n3LIaOwM6RP4);
            if (!_ynpyhyhJLVEBqk4aH8PuYDKwrpD)
                throw new DiscoveryException("Не удалось запустить автопоиск Bonjour {5C4E344A-ED2F-4C7A-9190-11B82ACA5B83}");
        }
        finally
        {
            Directory.SetCurrentDirectory(old);
        }
    }

    public override void StopSearch()
    {
        try
        {
            // When the library never loaded there is nothing native to release, and calling into
            // it would fail.
            if (!_CuaEyS9n8PalVhLZGn8CFLNaiBh)
                return;

            // Убиваем процесс
            // Only a responder that this code launched is killed; one that was already running
            // before StartSearch has no tracker and is left alone.
            foreach (var process in Process.GetProcessesByName(_F3rlX47cnVFWjqEGD2oj5suAm6W))
            {
                if (_5SWpiWbx9aZFyalDKz7kp4SUbCj != null)
                    process.Kill();
                process.Dispose();
            }

            _5SWpiWbx9aZFyalDKz7kp4SUbCj?.Dispose();
            _5SWpiWbx9aZFyalDKz7kp4SUbCj = null;

            if (_NrPPBd7C5vqZEY1n3LIaOwM6RP4 != IntPtr.Zero)
            {
                // The search is stopped only if it started, but the handle is always released;
                // either call failing raises an error, and the finally block still clears the
                // started flag.
                var stopped = !_ynpyhyhJLVEBqk4aH8PuYDKwrpD || BonjourNative._pd1WuD615o2GlpNmLyTlB7khrNj(_NrPPBd7C5vqZEY1n3LIaOwM6RP4);
                var released = BonjourNative._WNKcKYK1QA30LO8cYcBhlgXxClA(_NrPPBd7C5vqZEY1n3LIaOwM6RP4) == 0;
                _NrPPBd7C5vqZEY1n3LIaOwM6RP4 = IntPtr.Zero;
                _63FskLjhLY2cSQWpodzsgDvPlYH = null;
                if (!stopped || !released)
                    throw new DiscoveryException("Не удалось остановить автопоиск Bonjour {A0206796-57ED-4155-B765-772954ED99EB}");
            }
        }
        finally
        {
            // Cleared unconditionally so a later StopSearch never tries to stop the native search
            // twice.
            _ynpyhyhJLVEBqk4aH8PuYDKwrpD = false;
        }
    }

    /// <summary>
    /// Проверяем подключение к сети в ОС
    /// </summary>
    /// <returns>TRUE - Подключение в сети имеется. FALSE - решено не запускать поиск</returns>
    private bool HasNetworkConnection()
    {
        // Only a non-loopback IPv4 address counts; a machine with IPv6 alone is treated as having
        // no connection and Bonjour does not start.
        foreach (var address in Dns.GetHostAddresses(Dns.GetHostName()))
        {
            var isInternetWork = address.AddressFamily.ToString() == ProtocolFamily.InterNetwork.ToString();
            var isLoopback = address.ToString() == "127.0.0.1";
            if (isInternetWork && !isLoopback)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Проверяем, что найденное устройство не является SIP клиентом, принтером HP
    /// и другими устройствами, создающими ложное обнаружение
    /// </summary>
    private bool IsSuitableService(object serviceName)
    {
        // The name arrives as object and is cast here; a non-string value throws, and the caller's
        // catch logs it.
        string name = (string)serviceName;
        name = name.ToLower();
        if (name.Contains("xerox"))
            return false;
        if (name.Contains("netgear"))
            return false;
        if (name.Contains("router"))
            return false;
        if (name.Contains("brirarel"))
            return false;
        if (name.Contains("ubuntu"))
            return false;
        if (name.Contains("virtual"))
            return false;
        if (name.Contains("teamviewer"))
            return false;
        // The backslash patterns match names after AddDevice has turned the escaped space sequence
        // into a backslash, so "mac\\mini" means "mac mini" in the announced name.
        if (name.Contains("mac\\mini"))
            return false;
        if (name.Contains("_homekit"))
            return false;
        if (name.Contains("ecosys"))
            return false;
        if (name.Contains("avigilon") && name.Contains("acc\\web"))
            return false;
        // The name is already lower-cased, so the IgnoreCase options here change nothing.
        if (Regex.Match((string)name, "sip:.*@(\\w\\d)+", RegexOptions.IgnoreCase).Success) 
            return false;
        if (Regex.Match((string)name, "laser\\s?jet", RegexOptions.IgnoreCase).Success)
            return false;
        if (Regex.Match((string)name, "jenkins", RegexOptions.IgnoreCase).Success)
            return false;
        return true;
    }

    /// <summary>
    /// Добавляем в коллекцию новое найденное устройство.
    /// <param name="ip">IP-адрес</param>
    /// <param name="serviceName">Имя службы</param>
    /// <param name="txtRecord">TXT-запись (подробная информация о девайсе</param>
    /// </summary>
    private void AddDevice(string ip, string serviceName, string txtRecord)
    {
        try
        {
            // Bonjour escapes spaces as "\032"; replacing them with a backslash lets
            // ParseServiceName split brand from model, for example "Acme\032Cam1.local" becomes
            // brand "Acme", model "Cam1".
            serviceName = serviceName.Replace("\\032", "\\");

            if (!IsSuitableService(serviceName))
                return;

            string brand, model;
            ParseServiceName(serviceName, out brand, out model);

            var info = new DeviceInformation
            {
                IpAddress = ip,
                BrandName = brand,
                ModelName = model,
                AdditionalParameters = ParseTxtRecord(txtRecord),
            };

            RaiseDeviceFound(info);
        }
        catch (Exception ex)
        {
            LogFacade.LogExceptionMessage(ex, $"Ошибка при нахождении устройства Bonjour. Аргументы: {ip}, {serviceName}, {txtRecord}", "{F717CC56-D120-4F3D-A93D-10E63E776A99}");
        }
    }

    /// <summary>
    /// Разбираем имя сервиса и получаем из него название производителя и модель устройства
    /// </summary>
    private void ParseServiceName(string serviceName, out string brand, out string model)
    {
        // Only the part before the first dot is used; a name with no dot makes IndexOf return -1,
        // so Substring throws and AddDevice logs the error.
        var parts = serviceName.Substring(0, serviceName.IndexOf('.')).Split('\\');
        if (parts.Length > 1)
        {
            brand = parts[0];
            model = parts[1];
        }
        else
        {
            // With no separator the whole label is used as both brand and model.
            brand = parts[0];
            model = parts[0];
        }
    }

    /// <summary>
    /// Получаем их разобранной TXT-записи словарь ключ/значение
    /// Каждый элемент записи:
    /// 1. Первый байт обозначает размер следующего за ним блока
    /// 2. Сам блок имеет вид "Ключ=Значение".
    /// </summary>
    private Dictionary<string, string> ParseTxtRecord(string txtRecord)
    {
        var result = new Dictionary<string, string>();
        // Length bytes and entries are read from the UTF-8 bytes, and the loop is bounded by their
        // count; an entry length is limited to the bytes that remain.
        var bytes = Encoding.UTF8.GetBytes(txtRecord);

        int position = 0;
        string[] keys = new string[] { "model", "modelname", "name", "manufact", "device", "brand", "Mac" };
        {
            while (position < bytes.Length)
            {
                // Each entry is one length byte followed by that many bytes, so "\x07model=X"
                // gives length 7 and the entry "model=X".
                int length = bytes[position++];
                length = Math.Min(length, bytes.Length - position);
                string entry = System.Text.Encoding.UTF8.GetString(bytes, position, length);
                position += length;

                string[] pair = entry.Split('=');
                // Entries with no "=" or with more than one "=" are skipped.
                if (pair.Length == 2)
                {
                    string key = pair[0].ToLower();
                    string value = pair[1].ToLower();
                    for (int i = 0; i < keys.Length; i++)
                    {
                        // The first known key contained in the entry key wins, so the order of the
                        // keys array matters; "modelname" matches "model" first.
                        if (key.IndexOf(keys[i], StringComparison.InvariantCultureIgnoreCase) != -1)
                        {
                            // On a duplicate key, such as two entries that both map to "model",
                            // the first value is kept.
                            if (!result.ContainsKey(keys[i]))
                                result.Add(keys[i], value);
                            break;
                        }
                    }
                }
            }
        }

        return result;
    }

    private void StartResponderProcess(string fileName)
    {
        // The responder is started in server mode with no window so it runs hidden in the
        // background.
        var processStartInfo = new ProcessStartInfo(fileName, "-server")
        {
            RedirectStandardOutput = false, UseShellExecute = false, CreateNoWindow = true //  скрыть окно информации о запущенном процессе
        };
        var process = new Process { StartInfo = processStartInfo };
        process.Start();

        // The process is handed to a job tracker; StopSearch disposes the tracker after killing
        // the responder.
        _5SWpiWbx9aZFyalDKz7kp4SUbCj = new JobObjectTracker();
        _5SWpiWbx9aZFyalDKz7kp4SUbCj._5izitIbA8CXNf04TuwA6gnutU1D(process);
    }
}
