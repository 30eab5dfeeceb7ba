using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;
using System.Net;
using Gardalor;
using System.Runtime.Serialization.Json;
using System.Web;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using System.Timers;
using Gardalor.IpDevices;
using System.Resources;
using Gardalor.Config;
using Gardalor.IpDevices.IO;

public class NetPingStateReader {
  #region FIELDS

  private readonly CgiWebClient _cmdExecutor;
  private readonly ConnectionParameters _conParams;
  
  #endregion

  #region CONSTS

      #region IO ports

  public const int PortsPerBank = 16;

      #endregion

      #region Regexps

  private readonly Regex _modeRegex = new Regex("(?<=mode:)(\\d+)");

  private readonly Regex _medStateRegex = new Regex(@"ok\S*\s*\d\S*\s(?<state>\d)");
  private static readonly Regex _mdigiStateRegex = new Regex(@"direction\s*:\s*(?<direction>\d+).*?level_out\s*:\s*(?<level_out>\d+).*?level(_in){0,1}\s*:\s*(?<level_in>\d+)([^}]*?level\s*:\s*(?<level>\d+)){0,1}");
    
      #endregion

  #endregion

  #region ENUMS

  /// <summary>
  /// Типы NetPing устройств
  /// </summary>
  public enum NetPingDevType {
    Undefined,
    UniPing_RS485,
    NetPing_IO_v2,
    UniPing_v3,
    UniPing_Server_Solution,
    UniPing_Server_Solution_v3
  }

  public enum PortType {
    DigitalInput, 
    DigitalOutput
  }

  #endregion
  
  #region CONSTRUCTORS

  public NetPingStateReader(ConnectionParameters connectionParameters, CgiWebClient commandExecutor) 
 {    
  _cmdExecutor = commandExecutor;
  _conParams = connectionParameters;
}
  #endregion

  #region METHODS

  #region Device type

  public NetPingDevType GetDeviceType() {
    WebRequest webRequest = WebRequestFactory.CreateGetRequest(new RequestSettings(_conParams, "/devname.cgi"));
    string devName = _cmdExecutor.DownloadString(webRequest, null, null, null);
    return ParseDeviceType(devName);
  }

  #endregion

  #region Port states

  public string GetPortsState(NetPingDevType devType) {
    if ((devType == NetPingDevType.NetPing_IO_v2)||(devType == NetPingDevType.UniPing_v3)||(devType == NetPingDevType.UniPing_Server_Solution_v3)) return Get_MdigPortsState();
    else return Get_MedPortsState();
  }

  /// <summary>
  /// Получает состояние (открыт/закрыт) всех портов/реле для IO v2
  /// В UniPing v3 & Server solution v3 – все порты цифровые
  /// </summary>
  private string Get_MdigPortsState() {
    WebRequest webRequest = WebRequestFactory.CreateGetRequest(new RequestSettings(_conParams, "/io_get.cgi"));
    string portsState = _cmdExecutor.DownloadString(webRequest, null, null, null);
    if (string.IsNullOrEmpty(portsState)) {
      ErrorLogger.LogError("Не удалось получить состояния портов NetPing");
      return null;
    }
    return portsState;
  }

  /// <summary>
  /// Получает состояние (сухой/нет) контактов реле
  /// Специфичная функция только для UniPing RS485 и UniPing Server Solution!
  /// В NetPing IO v2 – обрабатывается в Get_MdigPortsState
  /// В UniPing v3 & Server solution v3 – все порты цифровые
  /// </summary>
  private string Get_MedPortsState()
  {
    WebRequest webRequest = WebRequestFactory.CreateGetRequest(new RequestSettings(_conParams, "/c1io_get.cgi"));// 1-8 ports
    string portsState = _cmdExecutor.DownloadString(webRequest, null, null, null);
    if (string.IsNullOrEmpty(portsState)) {
      ErrorLogger.LogError("Не удалось получить состояния портов 1-8 NetPing");
      return null;
    }
    webRequest = WebRequestFactory.CreateGetRequest(new RequestSettings(_conParams, "/c9io_get.cgi"));// 9-16 ports
    string portsState_more = _cmdExecutor.DownloadString(webRequest, null, null, null);
    if (string.IsNullOrEmpty(portsState_more)) {
      ErrorLogger.LogError("Не удалось получить состояния портов 9-16 NetPing");
      return null;
    }
    return portsState + portsState_more;
  }
  #endregion

  #region Pins info

  public List<DigitalPort> GetPinsInfo(NetPingDevType devType) {
    if (devType == NetPingDevType.NetPing_IO_v2) return null; // NetPing IO v2 конфигурируемый прибор, настройки распределения портов хранятся в памяти прибора, нельзя однозначно определить порт-реле, поэтому реализован только мониторинг, но не управление.
    if ((devType == NetPingDevType.UniPing_RS485)||(devType == NetPingDevType.UniPing_Server_Solution)) return Get_MoPortsState(); // Unipings, restricted type of 16-port device: 1-8 DigiOut, 9-16 DigiOut
    return Get_MdiPortsState(); // UniPing v3, Unipings Server Solution v3: 16/16 programmable I/O digi
  }

  /// <summary>
  /// Получает состояние (сухой/нет) для всех реле UniPing RS485 и UniPing Server Solution
  /// </summary>
  private List<DigitalPort> Get_MoPortsState()
  {
    WebRequest webRequest = WebRequestFactory.CreateGetRequest(new RequestSettings(_conParams, "/pwr_m_get.cgi"));
    string portsState = _cmdExecutor.DownloadString(webRequest, null, null, null);
    if (string.IsNullOrEmpty(portsState))
    {
      ErrorLogger.LogError("Не удалось получить состояния реле NetPing");
      return null;
    }
    return ParseMedPortsState(portsState);
  }

  /// <summary>
  /// Парсинг и создание списка DigitalPort-ов
  /// </summary>
  private List<DigitalPort> ParseMedPortsState( string portsState )
  {
    List<DigitalPort> pinsInfo = new List<DigitalPort>();
    int portNumber = PortsPerBank;
    // Matches: "pwr_m:mode:1 0\r\npwr_m:mode:1 1\r\npwr_m:mode:1 1\r\npwr_m:mode:0 0\r\npwr_m:mode:0 1\r\npwr_m:mode:0 0\r\npwr_m:mode:0 0\r\npwr_m:mode:1 0\r\npwr_m:mode:1 0\r\npwr_m:mode:1 0\r\npwr_m:mode:0 1\r\npwr_m:mode:1 0\r\npwr_m:mode:1 1\r\npwr_m:mode:0 0\r\npwr_m:mode:1 1\r\npwr_m:status:Ok\r\n"
    MatchCollection matches = _modeRegex.Matches(portsState);
    foreach (Match match in matches) {
      int portState = Int32.Parse(match.Value);
      pinsInfo.Add(new DigitalPort(portNumber, 
        portState == 1 ? 1 : 0)); // Ports opened - display as ON
      portNumber++;
    }
    return pinsInfo;
  }

  /// <summary>
  /// Получает состояние (режим+состояние) для портов UniPing v3 & UniPing Server Solution v3 – цифровые
  /// </summary>
  private List<DigitalPort> Get_MdiPortsState() {
    List<DigitalPort> pinsInfo = new List<DigitalPort>();
    int digiNumber = 1;
    int portNumber = PortsPerBank;
    bool paramExtract = true;
    while (paramExtract) { // retrieving 16-port states sequentially
      WebRequest webRequest = WebRequestFactory.CreateGetRequest(new RequestSettings(_conParams, String.Format("/relay.cgi?r{0}", digiNumber)));
      string oneDigiInputState = _cmdExecutor.DownloadString(webRequest, null, null, null);
      if (string.IsNullOrEmpty(oneDigiInputState)) {
        ErrorLogger.LogError("Не удалось получить состояние реле NetPing");
        return null;
      }
      Match match = _medStateRegex.Match(oneDigiInputState);
      if (match.Success) {
        int state = Int32.Parse(match.Groups["state"].Value);
        pinsInfo.Add(new DigitalPort(portNumber, state));
      } else paramExtract = false;
      digiNumber++;
      portNumber++;
    }
    return pinsInfo;
  }
  #endregion

  #region Parsing

  public static NetPingDevType ParseDeviceType(string devType)
  {
    if (!string.IsNullOrEmpty(devType)) {
      if (devType.IndexOf("UniPing RS485", StringComparison.InvariantCultureIgnoreCase) != -1) return NetPingDevType.UniPing_RS485;
      else if (devType.IndexOf("NetPing IO v2", StringComparison.InvariantCultureIgnoreCase) != -1) return NetPingDevType.NetPing_IO_v2;
      else if (devType.IndexOf("UniPing v3", StringComparison.InvariantCultureIgnoreCase) != -1) return NetPingDevType.UniPing_v3;
      else if (devType.IndexOf("UniPing Server Solution v3", StringComparison.InvariantCultureIgnoreCase) != -1) return NetPingDevType.UniPing_Server_Solution_v3;
      else if (devType.IndexOf("UniPing Server Solution", StringComparison.InvariantCultureIgnoreCase) != -1) return NetPingDevType.UniPing_Server_Solution;
    }
    return NetPingDevType.Undefined;
  }

  #endregion

  /// <summary>
  /// Находит и возвращает состояния всех портов
  /// !SPECIFIC
  /// Для UniPing v3, UniPing Server Solution v3 возвращаем портов с их типом: вход или выход
  /// </summary>
  public static List<DigitalPort> ParsePortsState(string portsState, PortType portType)
  {
    List<DigitalPort> pinsInfo = new List<DigitalPort>();
    int portNumber = 0;
    // Matches: "{direction:0,level_in:0,level_out:0,level:0, name:INPUT_DI1, type:0}", "{direction:1,level_in:0,level_out:0, name:OUTPUT1, type:0}", "{direction:3,level_in:1,level_out:0, echo:0, level:1, name:OUTPUT_1, type:1}"
    MatchCollection matches = _mdigiStateRegex.Matches(portsState);
    foreach (Match match in matches) {
      int direction = Int32.Parse(match.Groups["direction"].Value);
      if (portType == PortType.DigitalOutput) {
        // Output
        if (direction == 1) {
          int state = Int32.Parse(match.Groups["level_out"].Value);
          pinsInfo.Add(new DigitalPort(portNumber, state));
        }
        if (direction > 1) {
          int state = match.Groups["level"].Success ? Int32.Parse(match.Groups["level"].Value) : Int32.Parse(match.Groups["level_out"].Value);
          // Ports opened - display as ON
          pinsInfo.Add(new DigitalPort(portNumber, state));   
        }
      }
      else { // Input
        if (direction == 0) {
          int state = Int32.Parse(match.Groups["level_in"].Value);
          pinsInfo.Add(new DigitalPort(portNumber, state));
        }
      }
      portNumber++;
    }

    return pinsInfo;
  }
  #endregion
}
