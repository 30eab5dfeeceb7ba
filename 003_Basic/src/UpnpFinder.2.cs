/*
 * Finds UPnP devices from two sources: an Intel UPnP smart control point, which is always created,
 * and, on Windows, a native notifier type loaded by reflection from a library next to this
 * assembly. Both handlers run each candidate through CheckDevice, then build a DeviceInformation
 * whose IP address is extracted from a URL and pass it to OnDeviceFound. StartSearch creates the
 * sources and StopSearch detaches and drops them. The filter regexes are built once in the
 * constructor and shared by both handlers.
 */
using DeviceFinderBase = FinderBase;
using System;
using System.Text.RegularExpressions;

using Gardalor.IpDevices.Discovery;
using Gardalor;
using System.Reflection;
using System.IO;
using System.Linq;
using Intel.UPNP;

public class UpnpFinder : DeviceFinderBase {
    public override string GetName()
    {
       return "UpnpFinder";
    }

    public override void StartSearch()
    {  
      // The handler given here is the one StopSearch later removes from OnAddedDevice.
      _smartControlPoint = new UPnPSmartControlPoint(HandleIntelDevice);
      
      if(OperatingSystemExtensions.IsWindows(Environment.OSVersion))//если  ОС это позволяет,  
      {
        var windowsAssembly = GetWindowsAssemblyPath();
        // The first type in GetTypes order that implements IDeviceNotifier is used; First throws
        // InvalidOperationException if the library has none.
        var factoryType = windowsAssembly.GetTypes().First(x => x.GetInterfaces().Any(y => y == typeof(IDeviceNotifier)));
        // CreateInstance needs a public parameterless constructor on that type.
        _nativeFinder = (IDeviceNotifier)Activator.CreateInstance(factoryType);
        _nativeFinder.DeviceDiscovered += HandleMacroscopDevice;
        _nativeFinder.Subscribe();
      }

    }
    private System.Reflection.Assembly GetWindowsAssemblyPath()
    {
      // GetDirectoryName can return null; that case becomes a FileLoadException before the path is
      // combined.
      var executionPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      if(executionPath == null)
        throw new FileLoadException("Не удалось получить папку текущей исполняемой сборки");
      // LoadFile takes an absolute path, so the library must sit in the same folder as the
      // executing assembly.
      var assembly = Assembly.LoadFile(Path.Combine(executionPath, "Basic.Windows.dll"));
      return assembly;
          
    }
    public override void StopSearch()
    {
     
      // Both fields are null-checked, so StopSearch does nothing harmful when called before
      // StartSearch or a second time.
      if(_smartControlPoint !=null)
      {
        _smartControlPoint.OnAddedDevice -= HandleIntelDevice;
        _smartControlPoint = null;
      }
      if(_nativeFinder != null)
      {
        _nativeFinder.Unsubscribe();  
        // Assigning null clears every handler on DeviceDiscovered, not only HandleMacroscopDevice.
        _nativeFinder.DeviceDiscovered = null;
        _nativeFinder = null;
      }
    }
    #region private members

    private bool CheckDevice(object data)
    {
      try
      {
        // urn, modelName and manufacturer are set in both branches, while description and
        // friendlyName stay empty for IDeviceInfo because only UPnPDevice supplies them.
        string urn, modelName, manufacturer, description = string.Empty, friendlyName = string.Empty;
        if(data is UPnPDevice)
        {
          var device = (UPnPDevice)data;
          urn = device.DeviceURN;
          modelName = device.ModelName;
          manufacturer = device.Manufacturer;
          description = device.ModelDescription;
          friendlyName = device.FriendlyName;
        }
        else if(data is IDeviceInfo)
        {
          var device = (IDeviceInfo)data;
          urn = device.Type;
          modelName = device.ModelName;
          // For IDeviceInfo the manufacturer check uses SerialNumber, the same value
          // HandleMacroscopDevice stores as BrandName.
          manufacturer = device.SerialNumber;
        }
        else
          return false;
        // Any matching URN rejects the device. The first two checks use Contains, so any version
        // suffix matches. Only the printer URN is compared after lowercasing; the rest are exact,
        // case-sensitive matches.
        if(!String.IsNullOrEmpty(urn))
        {
          //Исключения по краткому имени urn
          if (urn.Contains("urn:schemas-upnp-org:device:InternetGatewayDevice"))
          {//маршрутизаторы и модемы  
            return false;
          }
          else if (urn.Contains("urn:schemas-wifialliance-org:device:WFADevice:1"))
          {//точки доступа
            return false;
          }
          else if(urn == "urn:schemas-upnp-org:device:GalsaVel:1")
          {//серверы Macroscop обрабатываем отдельно
            return false;
          }
          else if(urn.ToLower() == "urn:schemas-upnp-org:device:printer:1")
          {
            return false;            
          }
          else if(urn == "urn:schemas-upnp-org:device:BinaryLight:1")
          {
            return false;
          }
          else if(urn == "urn:schemas-upnp-org:device:DimmableLight:1")
          {
            return false;
          }
        }
        //Исключения по производителю
        if(!String.IsNullOrEmpty(manufacturer) && manufacturer.Equals("Microsoft Corporation") ||
           !String.IsNullOrEmpty(modelName) && modelName.Contains("Windows Media Player"))
        {//Windows Portable Device
           return false;
        }

        //Исключения по названию модели:
        if(!String.IsNullOrEmpty(modelName) && model_laserJet.IsMatch(modelName))return false;
        if (!String.IsNullOrEmpty(modelName) && model_kies.IsMatch(modelName)) return false; 
        // String == handles a null modelName without throwing.
        if(modelName == "Milestone Mobile Server")return false;
        //Исключения по другим признакам
        if (!String.IsNullOrEmpty(manufacturer) && macroscopRegexp.IsMatch(manufacturer) ||
            !String.IsNullOrEmpty(friendlyName) && macroscopRegexp.IsMatch(friendlyName) ||
            !String.IsNullOrEmpty(description) && macroscopRegexp.IsMatch(description)
          )
        {
          return false;
        }

          return true;
      }

      catch (Exception exc)
      {
        // Any exception during filtering rejects the device instead of reaching the discovery
        // callback.
        Logger.WriteExceptionInfo(exc, "Исключениия при фильтрации UPnP устрйоства. {630312CF-B3CD-4727-8929-04F273FD7343}");
        return false;
      }
    }

    private void HandleMacroscopDevice(IDeviceInfo device)
    {
      try
      {
        if(!CheckDevice(device))
        {
            return;
        }      
        string baseUrl;
        // A non-null DevicePassword is used as the URL for IP extraction; otherwise Location is
        // used, and Location is still stored as BaseUrl either way.
        if(device.DevicePassword != null)
        {
           baseUrl = device.DevicePassword;
        }
        else
        {
           baseUrl = device.Location;
        }
         
        //формирование объекта
        var port = new DeviceInformation();
        port.BrandName = device.SerialNumber;
        port.ModelName = device.ModelName;
        port.IpAddress = AddressParser.ExtractIpAddress(baseUrl);

        port.AdditionalParameters.Add("FriendlyName", device.Manufacturer);
        port.AdditionalParameters.Add("Description", device.Description);
        port.AdditionalParameters.Add("ModelNumber", device.DeviceAddress);
        port.AdditionalParameters.Add("BaseUrl",device.Location);
        port.AdditionalParameters.Add("SerialNumber",device.DeviceSerialNumber);
       
        OnDeviceFound(port);
      }
      catch (Exception e)
      {
        Logger.WriteExceptionInfo(e, "Исключении при обработке найденного UPnP устрйоства. Обработчик HandleMacroscopDevice");
      }
    }
    
    void HandleIntelDevice(UPnPSmartControlPoint simpleDiscoveryPoint, UPnPDevice device)
    {
      try {
        if (!CheckDevice(device))
          return;
        
         
        // PresentationURL is preferred. If it is null and BaseURL is also null, ToString throws,
        // and the catch below logs the error and drops the device.
        string something = device.PresentationURL ?? device.BaseURL.ToString();
        var newPort = new DeviceInformation();
        newPort.BrandName = device.Manufacturer;
        newPort.ModelName = device.ModelName;
        newPort.IpAddress = AddressParser.ExtractIpAddress(something);
        
        newPort.AdditionalParameters.Add("FriendlyName", device.FriendlyName);
        newPort.AdditionalParameters.Add("ModelDescription", device.ModelDescription);
        newPort.AdditionalParameters.Add("ModelNumber", device.ModelNumber);
  
        OnDeviceFound(newPort); 
    }
    catch (Exception e)
    {
     Logger.WriteExceptionInfo(e, "Исключении при обработке найденного UPnP устрйоства. Обработчик HandleIntelDevice");
    }
}
 #endregion
    #region private data memebers
    public UpnpFinder(){
      
      // IgnoreCase plus \s? matches "LaserJet", "laser jet" and "LASERJET"; \s* in the next
      // pattern also matches "KiesSyncServer".
      model_laserJet = new Regex(@"laser\s?jet",RegexOptions.IgnoreCase);
      model_kies     = new Regex(@"Kies\s*Sync\s*Server",RegexOptions.IgnoreCase);
      macroscopRegexp = new Regex(@"MACROSCOPMGTS",RegexOptions.IgnoreCase);

    }
    UPnPSmartControlPoint _smartControlPoint;
    private IDeviceNotifier _nativeFinder;
    private Regex model_laserJet;
    private Regex model_kies;
    private Regex macroscopRegexp;
    #endregion
}
