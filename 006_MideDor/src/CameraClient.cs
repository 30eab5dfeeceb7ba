using System;
using System.Data;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalOutputs;
using Basic.Device.Ptz;
using Newtonsoft.Json;

/// <summary>
/// Wraps the cgi-bin get and set requests. The command names and alarm keys it uses depend on one
/// firmware version probe, which runs on first need and is then cached for the life of the
/// instance.
/// </summary>
internal class CameraClient
{
  private readonly ConnectionParameters _conParams;
  private readonly SubStreamParameters _subParams;

  private readonly Lazy<bool> _hasFirmwareVersion;
  private readonly Lazy<AlarmOutputKeys> _alarmOutputKeys;

  #region ================================================================================================

  public CameraClient(ConnectionParameters conParams,
    SubStreamParameters subParams = null)
  {
    // The probe's HTTP request is deferred until HasFirmwareVersion, AlarmKeys or any Send*Command
    // is first used, so constructing the client sends nothing.
    _hasFirmwareVersion = new Lazy<bool>(DetectFirmwareVersion);
    _alarmOutputKeys =
      new Lazy<AlarmOutputKeys>(SelectAlarmOutputKeys);

    _conParams = conParams;
    _subParams = subParams;
  }

  /// <summary>
  /// Определяет, отвечает ли камера на запрос версии прошивки (camget-API)
  /// </summary>
  public bool HasFirmwareVersion
  {
    get
    {
      return _hasFirmwareVersion.Value;
    }
  }

  /// <summary>
  /// Получить набор cgi-сигнатур, которые нужно использовать для работы с камерой
  /// </summary>
  private AlarmOutputKeys AlarmKeys
  {
    get { return _alarmOutputKeys.Value; }
  }

  /// <summary>
  /// Определяет, какой выходной звуковой кодек нужно использовать
  /// </summary>
  public Gardalor.IpDevices.OutputSoundCodecs.OutputSoundCodec GetOutputSoundCodec()
  {
    var productType = GetModelName();
    // These two model substrings get size 512 instead of 1024; IsPtzModel checks the same
    // substrings.
    if (productType.IndexOf("ISDNO18", StringComparison.InvariantCultureIgnoreCase) != -1 ||
        productType.IndexOf("ISDNI10", StringComparison.InvariantCultureIgnoreCase) != -1)
      return new Gardalor.IpDevices.OutputSoundCodecs.G711UOutputSoundCodec(8000, 512);

    return new Gardalor.IpDevices.OutputSoundCodecs.G711UOutputSoundCodec(8000, 1024);
  }

  /// <summary>
  /// Получить модель камеры
  /// </summary>
  public string GetModelName()
  {
    string jsonResponse = SendGetCommand("system.information.product_name=&system.information.model_name");
    if (string.IsNullOrEmpty(jsonResponse))
    {
      throw new NoNullAllowedException("LTV-T-Series: Некорректный ответ камеры на запрос названия модели");
    }

    // Asks for both product_name and model_name and takes the first value found; for ...:["ok",
    // "X"] the match is X.
    const string jsonPath = @"(?<=system\.information\.\w+_name\"":\[\""ok\"",\s*\"").*?(?=\""\])";
    var match = System.Text.RegularExpressions.Regex.Match(jsonResponse, jsonPath);
    if (!match.Success)
    {
      throw new Basic.Exceptions.ParsingException("LTV-T-Series: Не удалось определить модель камеры");
    }

    return match.Value;
  }

  /// <summary>
  /// Получить имя потока камеры
  /// </summary>
  public string GetMediaPath()
  {
    // Main maps to index 1 and any other stream type to 2, so the fallback is "/stream1" or
    // "/stream2". _subParams must be non-null here; the PTZ and output controllers pass null and
    // do not call this.
    var index = _subParams.StreamType == Gardalor.StreamTypes.Main
      ? 1 : 2;
    string defaultMediaPath = string.Format("/stream{0}", index);

    //--- Для API прошивок cgi-bin... на протоколы rtp (554) и rtp/rtsps (991/322) не отвечает
    //--- (нет ни текущего mediapath, ни даже mediapaths для протоколов разных скоростей).
    //--- Поэтому перед get-запросом проверяем тип API и в случае cgi-bin... возвращаем статичный mediaPath
    if (HasFirmwareVersion)
    {
      return defaultMediaPath;
    }

    string jsonResponse =
      SendGetCommand(string.Format("network.rtsp.stream.{0}.url&network.rtsp.stream_{1}.url", index, index));

    string returnedMediaPath;
    bool succ = TryGetMediaPath(jsonResponse, out returnedMediaPath);
    if (succ)
    {
      return returnedMediaPath;
    }

    // An empty or unmatched reply is not an error; the default path is used instead.
    Logger.Warn("LTV-T-Series: Got wrong mediaPath from camera. Trying to use default mediaPath");

    return defaultMediaPath;
  }

  /// <summary>
  /// Получить состояния тревожных выходов
  /// </summary>
  public string GetAlarmOutputsState()
  {
    string jsonResponse = SendGetCommand(AlarmKeys.EventName);
    if (string.IsNullOrEmpty(jsonResponse))
    {
      throw new 
        DigitalOutputsControllerException("LTV-T-Series: Ошибка при получении состояний тревожных выходов");
    }
    return jsonResponse;
  }

  /// <summary>
  /// Выполняет set-запрос к камере
  /// </summary>
  public string SendSetCommand(string answerFragment)
  {
    // Reading AlarmKeys triggers the firmware probe on the first call, so the first set or get
    // costs one extra request.
    string url = string.Format("/cgi-bin/{0}{1}",
      AlarmKeys.SetCommand, answerFragment);

    var req = new RequestSettings(_conParams, url);
    req.SetPostData("ipcamera=test");
    var webRequest = WebRequestFactory.CreateGetRequest(req);
    string resultString =
      _responseReader.
      ReadResponse(webRequest, null, null, null);
    return resultString;
  }

  public string SendGetCommand(string answerFragment)
  {
    string url = string.Format("/cgi-bin/{0}{1}",
      AlarmKeys.GetCommand, answerFragment);
    
    var req = new RequestSettings(_conParams, url);
    req.SetPostData("ipcamera=test");
    var webRequest = WebRequestFactory.CreateGetRequest(req);
    string resultString =
      _responseReader.
      ReadResponse(webRequest, null, null, null);

    return resultString;
  }

  #region ================================================ Support methods

  /// <summary>
  /// Определяет, отвечает ли камера на запрос версии прошивки (camget-API)
  /// </summary>
  private bool DetectFirmwareVersion()
  {
    //--- используем получение fw-версии из-за того, что оно есть во всех API-прошивках
    string jsonResponse = CgiRequestExecutor.ExecuteGetRequest(_responseReader, _conParams,
      "/cgi-bin/camget?ipcam.system.information.fw_version");

    // The probe uses CgiRequestExecutor rather than SendGetCommand. SendGetCommand reads
    // AlarmKeys, which reads HasFirmwareVersion, and re-entering a Lazy from its own factory
    // throws InvalidOperationException. An empty reply means no camget API.
    if (string.IsNullOrEmpty(jsonResponse))
    {
      return false;
    }

    // Any "ok" value for fw_version counts; the version text itself is not kept.
    const string jsonPath = @"(?<=system\.information\.fw_version\"":\[\""ok\"",\s*\"").*?(?=\""\])";
    var match = System.Text.RegularExpressions.Regex.Match(jsonResponse, jsonPath);
    return match.Success;
  }

  /// <summary>
  /// Получить набор cgi-сигнатур, которые нужно использовать для работы с камерой
  /// </summary>
  private AlarmOutputKeys SelectAlarmOutputKeys()
  {
    if (!HasFirmwareVersion)
    {
      return AlarmOutputKeys.ModernAlarmOutput;
    }

    return AlarmOutputKeys.CameraAlarmOutput;
  }

  /// <summary>
  /// Разбирает ответ камеры с путём к потоку
  /// </summary>
  internal static bool TryGetMediaPath(string jsonResponse, out string mediaPath)
  {
    mediaPath = null;
    if (string.IsNullOrEmpty(jsonResponse))
    {
      return false;
    }

    var match = MediaPathRegex.Match(jsonResponse);
    if (!match.Success)
    {
      return false;
    }

    // The captured value has no leading slash, so live2 becomes "/live2".
    mediaPath = string.Format("/{0}", match.Groups["mediaPath"].Value);
    return true;
  }

  /// <summary>
  /// Matches stream.N.url or stream_N.url with a single-digit N, ignoring case.
  /// </summary>
  private static readonly System.Text.RegularExpressions.Regex MediaPathRegex = 
    new System.Text.RegularExpressions.Regex(@"rtsp.stream(_|\.)\d\.url""\s*:\s*\[\s*""ok""\s*,\s*""(?<mediaPath>.*?)""\s*]", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

  /// <summary>
  /// One reader is shared by all CameraClient instances.
  /// </summary>
  private static readonly HttpResponseReader _responseReader =
    new HttpResponseReader(false);

  #endregion

  #endregion
}
