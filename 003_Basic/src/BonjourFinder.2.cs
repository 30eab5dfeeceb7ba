using DeviceFinderBase = FinderBase;
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using System.Text.RegularExpressions;
using System.Reflection;
using Gardalor;
using Basic.Device.Discovery;
using System.Net;
using System.Text;
using System.Net.Sockets;
using Macroscop;

public partial class BonjourFinder : DeviceFinderBase {
    public override string GetName()
    {
       return "BonjourFinder";
    }

    public override void StartSearch()
    {
      if(!this.IpEnabled()) return;

      // Native binaries live under Externals\x64 or Externals\x86, so the folder must match the
      // bitness of the current process or BonjourLib.dll will not load.
      var arch = Environment.Is64BitProcess ? "x64" : "x86";
      var thisAssembly = Assembly.GetExecutingAssembly();
      var assemperBlyDirectory = IpDevicesCommon.GetAssemblyDirectory(thisAssembly);
      string currDir = Directory.GetCurrentDirectory();
      try
      {
        // The working directory is switched for the duration of the load so that the native
        // library's own dependencies resolve from the same folder; the finally block always
        // restores the caller's directory, even when an exception is thrown.
        Directory.SetCurrentDirectory(Path.Combine(assemperBlyDirectory,string.Format(@"Externals\{0}",arch)));
        DnsSDExe = Path.Combine(IpDevicesCommon.GetAssemblyDirectory(thisAssembly), string.Format(@"Externals\{0}\{1}.exe", arch, PROCESS_NAME));

        var dependenceLoader = new DependenceLoader(thisAssembly);
        // When the library fails to load, _CanExecute stays false and StopSearch then does
        // nothing, so a failed start never leads to native calls later.
        _CanExecute = dependenceLoader.Load(string.Format(@"Externals\{0}\BonjourLib.dll",arch));
        if(!_CanExecute)
        {
          LogHelper.LogError(string.Format("Не удалось загрузить Bonjour{0}.dll", arch));
          return;
        }
        // The delegate is kept in a field so it lives as long as the native browser that calls
        // back through it; a local would be collectable while native code still holds the pointer.
        _browseCallback = new Basic.BonjourNative.BrowserServiceFoundCallback(_HandleBrowse);
        _browserListPtr =  Basic.BonjourNative.CreateBrowser(_browseCallback);
        if(_browserListPtr != IntPtr.Zero)
        {
          Process[] processes;
          processes = System.Diagnostics.Process.GetProcessesByName(PROCESS_NAME);
          // mDNSResponder is launched only when no process with that name is running; an already
          // running responder is reused and is not tracked by _tempFile.
          if(processes.Length == 0)
          {//сервис не запущен, запустим его
            if (!File.Exists( DnsSDExe ))
              throw new DiscoveryException("Не возможно запустить автопоиск Bonjour. Файл mDNSResponder.exe не найден. {0DF8CE73-5F6C-4CBB-B142-9139E7607F49}");
            LaunchBonjourService(DnsSDExe);
          }
          foreach(var p in processes)
            p.Dispose();
          // _bonjourWasStarted gates the StopBrowser and FreeBrowser calls in StopSearch, so it is
          // set only from the real result of StartBrowser.
          _bonjourWasStarted = Basic.BonjourNative.StartBrowser(_browserListPtr);
          if(!_bonjourWasStarted)//Генерируется исключение. В случае, если мы не можем запустить процесс автопоиска, сообщаем об этом пользователю
            throw new DiscoveryException("Не удалось запустить автопоиск Bonjour {5C4E344A-ED2F-4C7A-9190-11B82ACA5B83}");
        }
      }
      finally
      {
        Directory.SetCurrentDirectory(currDir);
      }
    }

    public override void StopSearch()
    {
      try
      {
        if(!_CanExecute) return;//Если боннжура у нас вообще нет-делать ничего не нужно. У нас ошибка при запуске
        Process[] processes;
        processes = System.Diagnostics.Process.GetProcessesByName(PROCESS_NAME);//убивам запущенный нами процесс
        // A process with this name is killed only when this code launched the responder; one that
        // was already running before StartSearch is left alone.
        foreach (var p in processes)
        {
          if(_tempFile != null)
            p.Kill();
          p.Dispose();
        }
        if(_tempFile != null)
        {
          _tempFile.Dispose();//Если Bonjour уже работает, нам хватит и уже запущенного экзешника :). 
          _tempFile = null;
        }
        if(_browserListPtr != IntPtr.Zero)
        {
          var result = true;
          if(_bonjourWasStarted)//Если мы не смогли запустить операцию, то выбросится исключение
          {
             result =  Basic.BonjourNative.StopBrowser(_browserListPtr);
          }
          // DestroyBrowser runs even when StopBrowser failed or the browser never started; a
          // nonzero result from it is treated as failure. The pointer and callback are cleared
          // before the error is raised.
          var destroyed = Basic.BonjourNative.DestroyBrowser(_browserListPtr) == 0;
          _browserListPtr = IntPtr.Zero;
          _browseCallback = null;
          if(!result || !destroyed)
            throw new DiscoveryException("Не удалось остановить автопоиск Bonjour {A0206796-57ED-4155-B765-772954ED99EB}");
        }
      }
      finally
      {
         // The flag is reset even when stopping throws, so a repeated StopSearch will not call
         // StopBrowser on the same pointer again.
         _bonjourWasStarted = false;
      }
    }
    #region private members 
    private bool IpEnabled()
    {       
        var hostEntry =  Dns.GetHostAddresses(Dns.GetHostName());
        foreach (System.Net.IPAddress address in hostEntry)
        {
           var isAddressIPv4 = address.AddressFamily.ToString() == ProtocolFamily.InterNetwork.ToString();
           var isOwnAddress =  address.ToString() == "127.0.0.1";//поиск по локальному интерфейсу выгребал бонжур на только что поставленном линухе, не знаю как это исправить...
           if(isAddressIPv4 && !isOwnAddress)//есть одна сетевая карта, обладающих IPv4 адресом
           {                          
                return true;
           }             
        }
        return false;       
    }
    private bool IsIpDevice(object data)
    {
        // The name is lowercased once, so every Contains check below must use lowercase patterns.
        var name = (string)data;
        //всяческие фильтры:
        name = name.ToLower();     
        
        if(name.Contains("xerox"))return false;
        if(name.Contains("netgear"))return false;
        if(name.Contains("router"))return false;
        if(name.Contains("macroscop"))return false;
        if(name.Contains("ubuntu"))return false;
        if(name.Contains("virtual"))return false;
        if(name.Contains("teamviewer"))return false;
        // The name reaches this point with \032 already replaced by a backslash, so "mac\mini"
        // matches the escaped space in a service name.
        if(name.Contains("mac\\mini"))return false;
        if(name.Contains("_homekit"))return false;
      //sip
        var reg = new Regex(@"sip:.*@(\w\d)+",RegexOptions.IgnoreCase);
        if(reg.Match(name).Success)return false;
     
        reg= new Regex(@"laser\s?jet",RegexOptions.IgnoreCase);
        if(reg.Match(name).Success)return false;

        reg = new Regex(@"jenkins",RegexOptions.IgnoreCase);
        if(reg.Match(name).Success)return false;

        return true;
    }
    private void _HandleBrowse(string address, string name,string additionalData)
    {
       //Обработчик для сторонних устройсв
        try
        {
          // Bonjour escapes a space as \032, and this replacement turns it into a single
          // backslash. ParseCameraName then splits brand and model on that backslash, so the two
          // steps must stay in this order.
          name = name.Replace(@"\032",@"\");
          if(!IsIpDevice(name)) return;//фильтруем устройства .
          string brandName, modelName;
          ParseCameraName(name,out brandName,out modelName);
          var device = new DeviceInformation{IpAddress = address, BrandName = brandName, ModelName = modelName,AdditionalParameters = FillAdditionalParameters(additionalData)};
          OnDeviceFound(device);
        }
        catch (Exception ex)
        {
          LogHelper.LogException(ex, String.Format("Ошибка при нахождении устройства Bonjour. Аргументы: {0}, {1}, {2}", address, name, additionalData), "{F717CC56-D120-4F3D-A93D-10E63E776A99}");
        }
    }
    private void ParseCameraName(string full,out string company, out string model)
    {
        string[] split;
        // Only the part before the first dot is used. A name with no dot makes IndexOf return -1,
        // Substring throws, and _HandleBrowse logs the error and drops the device.
        string cutName = full.Substring(0, full.IndexOf('.')); 
        split = cutName.Split(new char[] { '\\' });  
        if(split.Length > 1)
        {
           company = split[0];
           model = split[1];
           return;
        }
        // With no separator, the whole label is used as both brand and model, so "axis.local"
        // gives brand "axis" and model "axis".
        company = split[0];
        model = split[0];
    }
    /// <summary>
    /// The data is parsed as a TXT record: a length byte, then that many UTF-8 bytes, repeated. For
    /// example, the bytes 5,'a','=','b','c','d' give the pair a=bcd.
    /// </summary>
    private Dictionary<string,string> FillAdditionalParameters(string  data)
    {
        Dictionary<string,string> model = new Dictionary<string, string>();
        var encoding = System.Text.Encoding.UTF8.GetBytes(data);
        int i = 0;
        var re = new string[]{"model","modelname","name","manufact","device","brand","Mac"};

        // The loop is bounded by the length of the UTF-8 byte array that the index walks, and each
        // entry length is limited to the bytes that remain.
        while(i < encoding.Length)
        {
            int len = encoding[i++];
            len = Math.Min(len, encoding.Length - i);
            var entry = System.Text.Encoding.UTF8.GetString(encoding,i,len);           
            i+= len;//Пропускаем чтенную строку

            var kvPair = entry.Split('=');
            // Entries that have no '=' or contain more than one '=' are skipped.
            if(kvPair.Length == 2)
            {
                var key = kvPair[0].ToLower();
                var value = kvPair[1].ToLower();
                // The first matching pattern in array order wins, so a key "modelname" is stored
                // under "model". If two entries map to the same pattern, the later value replaces
                // the earlier one.
                foreach(var rs in re)
                    if(key.IndexOf(rs, StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        model[rs] = value;
                        break;
                    }
            }
            
        }
        return model; 
    }
    private void LaunchBonjourService(string fullExePath)
    {
        ProcessStartInfo container = new ProcessStartInfo(fullExePath,"-server");
        container.RedirectStandardOutput = false;
        container.UseShellExecute = false;
        container.CreateNoWindow = true;
        Process temp = new Process();
        temp.StartInfo = container;
        temp.Start();
        // The child is placed in a tracker object that StopSearch disposes.
        _tempFile = new ChildProcessJobTracker();
        _tempFile.AssignProcess(temp);
    }
    #endregion
    #region private data memebers
    private const string PROCESS_NAME = "mDNSResponder";
    private string DnsSDExe;
    private bool _bonjourWasStarted = false;
    private IntPtr _browserListPtr = IntPtr.Zero;
    private Basic.BonjourNative.BrowserServiceFoundCallback _browseCallback;
    private bool _CanExecute = false;
    private ChildProcessJobTracker _tempFile;//класс для контроля запущенного нами процесса mDNSResponder.exe
    #endregion
}
