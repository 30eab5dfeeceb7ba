/*
 * Registers a camera device type with the plugin host and supplies a PTZ controller that drives
 * the camera over CGI requests. The static constructor fills the model-name table and port
 * descriptors before Initialize runs RegisterSeries, which reads that table, attaches discovery
 * and camera-service factories, and registers MJPEG and RTSP/RTP stream descriptions.
 * Mfd10PtzService must obtain a session in ConfigureCapabilities; each later command goes through
 * ExecuteCommand, which appends the session key, sends a session header and checks the JSON reply,
 * while the last started action tells Stop which stop request to send.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Basic.Device.Ptz.Enums;
using Basic.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class IdisDevicePlugin : IPlugin
{
  /// <summary>
  /// Set by the static constructor; RegisterSeries puts only SecondaryPtzPortDescriptor into the
  /// registration's port list.
  /// </summary>
  public static int PtzPort;
  /// <summary>
  /// Bitrate passed to the G.711 u-law output codec created in RegisterSeries.
  /// </summary>
  private const int G7111Bitrate = 800;
  public static ExternalNetworkPortDescriptor PtzPortDescriptor;
  public const string AlternativeDeviceGuid = "3689A466-C0A1-4F1E-AF34-8EDACABEA210";
  public const string IdisDeviceTypeGuid = "AE1D742A-35D8-4C34-90BF-BEADAD1B6184";
  public const string IdisBrandName = "IDIS";
  /// <summary>
  /// RegisterSeries indexes this table with IdisDeviceTypeGuid, so that key must be added before
  /// Initialize runs.
  /// </summary>
  public static Dictionary<Guid, string> IdisModelNames;
  public static int SecondaryPtzPort;
  public static ExternalNetworkPortDescriptor SecondaryPtzPortDescriptor;

  #region common
  /// <summary>
  /// Registers the device type first, then two media stream descriptions that share the device type
  /// guid and stream-type set and differ only in stream format.
  /// </summary>
  private void RegisterSeries(IPluginHost host)
  {
    DevType_RegInfo pRegInfo = new DevType_RegInfo
    {
      DeviceTypeGuid = new Guid(IdisDeviceTypeGuid),
      GetDiscoveryKit = CreateDiscoveryKit
    };
    {
      pRegInfo.SupportedOutputSoundCodec = new G711UOutputSoundCodec(G7111Bitrate);
      // Throws KeyNotFoundException if the table lacks this guid.
      pRegInfo.DevTypeModelName = IdisModelNames[pRegInfo.DeviceTypeGuid];
      pRegInfo.DevTypeBrandName = IdisBrandName;
      pRegInfo.Capabilities = DevType_Capabilities.HardwareResolutionIndifferent |
                              DevType_Capabilities.AutoForceTranscoding |
                              DevType_Capabilities.OnceEachSubStream |
                              DevType_Capabilities.SoundOutput |
                              DevType_Capabilities.DirectFileAccess;
      pRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
      {
        HttpPortDescriptors.DefaultHttpPort,
        SecondaryPtzPortDescriptor
      };
      // Called per camera; it maps each channel stream type to the stream class used for it, with
      // every live, secondary and metadata type sharing one RTSP provider class.
      pRegInfo.GetCameraService = (conParam, subParams) =>
      {
        CameraService pCamera = new CameraService(conParam, subParams);
        pCamera.StreamClasses[ChannelStreamTypes.Snapshot] = typeof(SnapshotStream);
        pCamera.StreamClasses[ChannelStreamTypes.Primary] = typeof(Mfd10RtspStreamProvider);
        pCamera.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(Mfd10RtspStreamProvider);
        pCamera.StreamClasses[ChannelStreamTypes.Metadata] = typeof(Mfd10RtspStreamProvider);

        // The extra live and archive streams are mapped only when exactly two sub-stream parameter
        // sets arrive; with one set or three they stay unmapped here.
        if (subParams.Length == 2)
        {
          pCamera.StreamClasses[ChannelStreamTypes.ExtraStream] =
            typeof(Mfd10RtspStreamProvider);

          pCamera.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] =
            typeof(Mfd10RtspStreamProvider);
        }
        return pCamera;
      };
      pRegInfo.DeviceAlternativeGuids = new[]
      {
        new Guid(AlternativeDeviceGuid)
      };
    }
    host.RegisterDevType(pRegInfo);

    {
      MediaStream_RegInfo pMediaStreamType = new MediaStream_RegInfo
      {
        DeviceTypeGuid = new Guid(IdisDeviceTypeGuid),
        StreamFormat = VideoStreamFormats.Mjpeg,
        ConnectionType = NetworkConnectionTypes.Direct
      };
      pMediaStreamType.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary |
                                                           ChannelStreamTypes.ExtraStream |
                                                           ChannelStreamTypes.PrimarySecondary |
                                                           ChannelStreamTypes.ExtraArchiveStream |
                                                           ChannelStreamTypes.Snapshot |
                                                           ChannelStreamTypes.Metadata |
                                                           ChannelStreamTypes.Auxiliary;
      host.RegisterMediaStreamInfo(pMediaStreamType);
    }
    {
      MediaStream_RegInfo pMediaStreamType = new MediaStream_RegInfo
      {
        DeviceTypeGuid = new Guid(IdisDeviceTypeGuid),
        StreamFormat = VideoStreamFormats.RtspRtp,
        ConnectionType = NetworkConnectionTypes.Direct
      };
      pMediaStreamType.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary |
                                                           ChannelStreamTypes.ExtraStream |
                                                           ChannelStreamTypes.PrimarySecondary |
                                                           ChannelStreamTypes.ExtraArchiveStream |
                                                           ChannelStreamTypes.Snapshot |
                                                           ChannelStreamTypes.Metadata |
                                                           ChannelStreamTypes.Auxiliary;
      host.RegisterMediaStreamInfo(pMediaStreamType);
    }

  }

  #endregion

  #region iDIS
  /// <summary>
  /// Runs once before the type is first used, so the model table and both port descriptors exist
  /// before Initialize calls RegisterSeries. Both PTZ port fields are set to the same number.
  /// </summary>
  static IdisDevicePlugin()
  {
    PtzPort = 8016;
    PtzPortDescriptor =
      new ExternalNetworkPortDescriptor(PtzPort, PtzPort,
        "PtzPortName", "PtzPortComment",
        NetworkPortType.DestinationCgiCommands,
        ProtocolType.Tcp);
    IdisModelNames = new Dictionary<Guid, string>();
    SecondaryPtzPort = 8016;
    SecondaryPtzPortDescriptor =
      new ExternalNetworkPortDescriptor(SecondaryPtzPort, SecondaryPtzPort,
        "PtzPortName", "PtzPortComment",
        NetworkPortType.DestinationCgiCommands,
        ProtocolType.Tcp);

    IdisModelNames.Add(new Guid(IdisDeviceTypeGuid), "DC-XXXXX");
    // Registers each table entry with DeviceTypeRegistry; after the Add above that is one entry.
    foreach (Guid item in IdisModelNames.Keys)
        DeviceTypeRegistry.RegisterModel(item, IdisModelNames[item]);
  }

  public Guid Id
  {
    get { return new Guid("71C7F288-6BA9-4BD3-B45F-FEAA23B256DB"); }
  }
  public string Name
  {
    get { return IdisBrandName; }
  }

  public string VendorName { get { return "Macroscop"; } }

  public void Initialize(IPluginHost host)
  {
    RegisterSeries(host);
  }

  /// <summary>
  /// Both patterns match "DC-" anywhere in the text, ignoring case, so names such as "dc-1234" also
  /// pass.
  /// </summary>
  private Regex _modelNameRegex = new Regex("DC-", RegexOptions.IgnoreCase);
  private Regex _modelDescriptionRegex = new Regex("DC-", RegexOptions.IgnoreCase);

  /// <summary>
  /// Invoked through the GetDiscoveryKit delegate; each call builds a new kit with two finder and
  /// verificator pairs.
  /// </summary>
  private DiscoveryKit CreateDiscoveryKit()
  {
    DiscoveryKit discoveryKit = new DiscoveryKit();
    // The plain finder verifies with the ModelOnly flag, the HTTP finder below with None, using
    // the same two patterns.
    discoveryKit.AddTools(new DeviceFinder(), new RegexVerificator(_modelNameRegex, _modelDescriptionRegex, RegexVerificationFlags.ModelOnly));
    discoveryKit.AddTools(new HttpDeviceFinder(), new RegexVerificator(_modelNameRegex, _modelDescriptionRegex, RegexVerificationFlags.None));
    discoveryKit.AuthInformation = new NetworkCredential("admin", "");
    return discoveryKit;
  }
  #endregion
}

/// <summary>
/// Sends pan, tilt, zoom, focus, home and preset requests; ConfigureCapabilities must succeed first
/// because every request carries the session values.
/// </summary>
internal class Mfd10PtzService : PtzControllerBase
{
  #region Члены

  /// <summary>
  /// Supplies SessionKey for each URL and SessionId for each request header.
  /// </summary>
  readonly NexusSession _sessionObtainer;
  /// <summary>
  /// Upper bound for pan and tilt speeds placed in the speed command.
  /// </summary>
  private const int MaxDegreesRotastionSpeed = 70;
  /// <summary>
  /// {0} receives the azimuth speed and {1} the elevation speed.
  /// </summary>
  private const string ContiniousSpeedCommand = "/Nexus.cgi?action=PTSpeedModeSet&Azimuth_Speed={0}&Elevation_Speed={1}";
  /// <summary>
  /// Last started move, zoom or focus action; Stop reads it and does not change it.
  /// </summary>
  PtzAction _currentAction;
  #endregion

  #region Конструкторы

  public Mfd10PtzService(ConnectionParameters conParams) : base(conParams)
  {
    _sessionObtainer = new NexusSession(conParams);
  }

  #endregion

  #region Инициализация

  /// <summary>Инициализаци устройства.</summary>
  public override void ConfigureCapabilities()
  {
    // Without a session no command can be built, so failure throws ConnectionException and leaves
    // every capability flag unset.
    if (!_sessionObtainer.GetDeviceSession())
      throw new ConnectionException("Не удалось авторизоваться на камеру");

    // A non-zero return code here throws from CheckResponse, so the capability flags below are set
    // only after control is granted.
    GainControlOnDevice();
    PtzCapabilities.SupportedContiniousMoveDirections = PanTiltDirection.All;
    PtzCapabilities.ZoomSupports = PtzCapabilities.ContiniousZoomSupports = true;
    PtzCapabilities.HomePositionSupports = true;
    PtzCapabilities.AutoFocusSupports = true;
    PtzCapabilities.ManualFocusSupports = PtzCapabilities.ContiniousFocusSupports = true;
  }

  /// <summary>
  /// Every command URL already holds "?action=", so the postfix joins with "&amp;"; nocache carries
  /// the current UTC time formatted for CGI.
  /// </summary>
  private string UrlSessionPostfix()
  {
    return string.Format("&session={0}&nocache={1}", 
      _sessionObtainer.SessionKey, 
      CgiTimeFormatter.ToCgiTime(DateTime.UtcNow));
  }

  void GainControlOnDevice()
  {
    var urli = "/Nexus.cgi?action=SERVERRemoteControlRequestAsync&Forced=0";
    ExecuteCommand(urli);
  }

  void ExecuteCommand(string url)
  {
    url += UrlSessionPostfix();
    var info = new RequestSettings(ConParams, url);
    // The header text is "PHPSESSID=" followed by the session id.
    info.AddHeader(string.Format("PHPSESSID={0}", _sessionObtainer.SessionId));
    var request = RequestFactory.CreateWebRequest(info);
    // The full reply is read as a string and passed to CheckResponse, which throws on failure.
    var responce = WebResponseReader.GetResponseString(request, null, null, null);
    CheckResponse(responce);
  }

  /// <summary>
  /// Takes the value of the top-level object's first property and reads "Return Code" from it; for
  /// {"R":{"Return Code":0}} the method returns, while a code of 3 throws with that object's
  /// "Return String". A reply that is not JSON makes deserialization throw.
  /// </summary>
  private static void CheckResponse(string responce)
  {
    var o = JsonConvert.DeserializeObject<JObject>(responce);
    var firstChild = o.First.First;
    var retunCode = firstChild.Value<int>("Return Code");
    if (retunCode != 0)
    {
      var retString = firstChild.Value<string>("Return String");
      throw new CgiCommandExecutorException("Ошибка при выполнении PTZ-команды. " + retString);
    }
  }

  #endregion

  /// <summary>Переходит в позицию HOME.</summary>
  public override void MoveToHome()
  {
    ExecuteCommand("/Nexus.cgi?action=PTSendHome");
  }

  /// <summary>Очищает состояние сервиса.</summary>
  public override void CleanUp()
  {
    // Ends the session obtained in ConfigureCapabilities.
    _sessionObtainer.StopSession();
  }

  /// <summary>Поворачивает.</summary>
  protected override void ContinuousMove(int degreesAzimuthSpeed, int degreesElevationSpeed)
  {
    // Recorded before the request is sent, so it stays Move even if the request throws.
    _currentAction = PtzAction.Move;
    // Both speeds pass through LimitToRange with bounds 0 and MaxDegreesRotastionSpeed before
    // going into the command.
    int a = LimitToRange(degreesAzimuthSpeed, 0, MaxDegreesRotastionSpeed, true);
    int b = LimitToRange(degreesElevationSpeed, 0, MaxDegreesRotastionSpeed, true);

    // For speeds 20 and 10 this yields
    // "/Nexus.cgi?action=PTSpeedModeSet&Azimuth_Speed=20&Elevation_Speed=10".
    string f = string.Format(ContiniousSpeedCommand, a, b);
    ExecuteCommand(f);
  }

  public override void Stop()
  {
    // Move sends both speeds as 0, zoom and focus send their own stop requests, and any other
    // action sends nothing.
    switch (_currentAction)
    {
      case PtzAction.Move:
        ExecuteCommand(string.Format(ContiniousSpeedCommand, 0, 0));
        break;
      case PtzAction.ZoomIn:
      case PtzAction.ZoomOut:
        ExecuteCommand("/Nexus.cgi?action=DLTVZoomStop");
        break;
      case PtzAction.FocusIn:
      case PtzAction.FocusOut:
        ExecuteCommand("/Nexus.cgi?action=DLTVFocusStop");
        break;
    }
  }

  /// <summary>Двигает объектив VarifocalCamera в плюс.</summary>
  protected override void ContinuousZoomIn(int speed)
  {
    _currentAction = PtzAction.ZoomIn;
    // The rate request goes first, so a rejected rate throws before the zoom request is sent;
    // speed is passed without clamping.
    SetZoomSpeed(speed);
    ExecuteCommand(string.Format("/Nexus.cgi?action=DLTVZoomCountsIncrement"));
  }

  /// <summary>Двигает объектив VarifocalCamera в минус.</summary>
  protected override void ContinuousZoomOut(int speed)
  {
    _currentAction = PtzAction.ZoomOut;
    SetZoomSpeed(speed);
    ExecuteCommand(string.Format("/Nexus.cgi?action=DLTVZoomCountsDecrement"));
  }

  private void SetZoomSpeed(int speed)
  {
    string f = string.Format("/Nexus.cgi?action=DLTVZoomChangeRatePercentageSet&DeviceID=0&Zoom_Rate={0}", speed);
    ExecuteCommand(f);
  }

  /// <summary>Задействует autofocus.</summary>
  public override void SetAutoFocus()
  {
    ExecuteCommand(string.Format("/Nexus.cgi?action=DLTVAutoFocusSet&AutoFocus=1"));
  }

  /// <summary>Двигает объектив VarifocalCamera в плюс.</summary>
  protected override void ContinuousFocusIn(int speed)
  {
    _currentAction = PtzAction.FocusIn;
    ExecuteCommand("/Nexus.cgi?action=DLTVFocusCountsIncrement");
  }

  /// <summary>Двигает объектив VarifocalCamera в минус.</summary>
  protected override void ContinuousFocusOut(int speed)
  {
    _currentAction = PtzAction.FocusOut;
    ExecuteCommand("/Nexus.cgi?action=DLTVFocusCountsDecrement");
  }

  /// <summary>Позиционирует объект по известному ID.</summary>
  public override void SetPresetPosition(int id)
  {
    // The id is shifted by one: id 0 is sent as Index=1, id 4 as Index=5.
    ExecuteCommand(string.Format("/Nexus.cgi?action=PTScanListPointGoTo&Index={0}", id + 1));
  }

  /// <summary>Возаращает информацию о всех позиция PTZPreset.</summary>
  public override string[] GetPresetsNames()
  {
    // Fills PresetNames through InitializePresetNames with a count of 20, without any request to
    // the camera.
    InitializePresetNames(20);
    return PresetNames;
  }
}
