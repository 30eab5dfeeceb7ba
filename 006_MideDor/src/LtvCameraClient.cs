using System;
using System.Data;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Exceptions;

/// <summary>
/// Выполняет запросы к устройству и определяет модель камеры LTV
/// </summary>
internal class LtvCameraClient
{
    /// <summary>
    /// Параметры подключения к камере
    /// </summary>
    private readonly ConnectionParameters _conParams;

    /// <summary>
    /// Параметры потока
    /// </summary>
    private readonly SubStreamParameters _subParams;

    /// <summary>
    /// Accepts both "stream.N.url" and "stream_N.url" spellings, since the request asks for both
    /// keys; the captured path has no leading slash.
    /// </summary>
    private static readonly Regex
        _mediaPathRegex = new Regex(
            "rtsp.stream(_|\\.)\\d\\.url\"\\s*:\\s*\\[\\s*\"ok\"\\s*,\\s*\"(?<mediaPath>.*?)\"\\s*]",
            RegexOptions.IgnoreCase);

    private static readonly CgiWebClient
        _requestSender = new CgiWebClient(false);

    private readonly Lazy<bool> _isFirmwareReady;
    private readonly Lazy<CameraCommandNames> _commandNames;

    /// <summary>
    /// Создает экземпляр класса <see cref="LtvCameraClient"/>
    /// </summary>
    /// <param name="conParams">Параметры подключения к камере</param>
    /// <param name="subParams">Параметры потока</param>
    public LtvCameraClient(ConnectionParameters conParams, SubStreamParameters subParams = null)
    {
        // Firmware probing costs one HTTP request and runs on first use. PublicationOnly keeps only
        // a successful result, so a failed probe is tried again on the next use.
        _isFirmwareReady =
            new Lazy<bool>(CheckFirmwareReady,
                System.Threading.LazyThreadSafetyMode.PublicationOnly);
        // Depends on IsFirmwareReady, so the first command sent also triggers the firmware probe.
        _commandNames =
            new Lazy<CameraCommandNames>(SelectCommandNames,
                System.Threading.LazyThreadSafetyMode.PublicationOnly);
        _conParams = conParams;
        _subParams = subParams;
    }

    /// <summary>
    /// Возвращает признак, указывающий, что камера определена как LTV-T-Series
    /// </summary>
    public bool IsFirmwareReady
    {
        get { return _isFirmwareReady.Value; }
    }

    /// <summary>
    /// Возвращает специфичные значения параметров для запроса конфигураций камеры 
    /// </summary>
    private CameraCommandNames CommandNames
    {
        get { return _commandNames.Value; }
    }

    /// <summary>
    /// Возвращает кодек для добавления аудио потока в поток RTP
    /// </summary>
    /// <returns>Выходной кодек аудио потока</returns>
    public OutputSoundCodec CreateOutputCodec()
    {
        string modelName = GetModelName();
        // These two model families get half-size audio packets: 512 instead of 1024 bytes at 8000
        // Hz G.711 mu-law.
        if (modelName.IndexOf("ISDNO18", StringComparison.InvariantCultureIgnoreCase) != -1 ||
            modelName.IndexOf("ISDNI10", StringComparison.InvariantCultureIgnoreCase) != -1)
        {
            return new G711UOutputSoundCodec(8000, 512);
        }
        return new G711UOutputSoundCodec(8000, 1024);
    }

    /// <summary>
    /// Выполняет запрос модель камеры
    /// </summary>
    /// <returns>Модель камеры</returns>
    /// <exception cref="DataException">Некорректный ответ камеры</exception>
    /// <exception cref="ParsingException">Не удалось определить модель камеры</exception>
    public string GetModelName()
    {
        // Asks for both product_name and model_name; the first one the regex finds is returned.
        string response = SendGetCommand("system.information.product_name=&system.information.model_name");
        // An empty or null reply throws NoNullAllowedException, which derives from DataException,
        // as documented above.
        if (string.IsNullOrEmpty(response))
            throw new NoNullAllowedException("LTV-T-Series: Некорректный ответ камеры на запрос названия модели");
        // Lazy ".*?" stops at the first closing quote and bracket, e.g.
        // "system.information.model_name":["ok", "X1"] gives X1.
        Match match = Regex.Match(response, "(?<=system\\.information\\.\\w+_name\":\\[\"ok\",\\s*\").*?(?=\"])");
        if (!match.Success)
            throw new ParsingException("LTV-T-Series: Не удалось определить модель камеры");
        return match.Value;
    }

    /// <summary>
    /// Определяет путь к видеопотоку
    /// </summary>
    /// <returns>Путь к видеопотоку</returns>
    public string GetMediaPath()
    {
        // Main video uses profile 1; any other stream type uses profile 2.
        int profileNum = _subParams.StreamType == StreamTypes.Main ? 1 : 2; // 1 - профиль основного потока 2 - профиль дополнительного потока
        string path = string.Format("/stream{0}", profileNum);
        // Cameras answering camget use the fixed /streamN path without asking the camera.
        if (IsFirmwareReady)
        {
            return path;
        }
        // Both key spellings are requested in one call because firmwares differ in which one they
        // report.
        string response = SendGetCommand(
            string.Format("network.rtsp.stream.{0}.url&network.rtsp.stream_{1}.url", profileNum, profileNum));
        if (TryParseMediaPath(response, out string customPath))
        {
            return customPath;
        }
        // A missing or unparsable answer is not fatal; the default /streamN path is used instead.
        ErrorLogger.LogError("LTV-T-Series: Got wrong mediaPath from camera. Trying to use default mediaPath");
        return path;
    }

    /// <summary>
    /// Выполняет запрос в cgi интерфейс с помощью команд камеры из группы set и возвращает результат
    /// </summary>
    /// <param name="query">Строка запроса</param>
    /// <returns>Ответ камеры</returns>
    public string SendSetCommand(string query)
    {
        string path = string.Format("/cgi-bin/{0}{1}", CommandNames.SetCommand, query);
        var request = new RequestSettings(_conParams, path);
        request.UpdateHttpParametersString("ipcamera=test");
        var httpWebRequest = WebRequestFactory.CreateGetRequest(request);
        return _requestSender.DownloadString(httpWebRequest);
    }

    /// <summary>
    /// Выполняет запрос в cgi интерфейс с помощью команд камеры из группы get и возвращает результат
    /// </summary>
    /// <param name="query">Строка запроса</param>
    /// <returns>Ответ камеры</returns>
    public string SendGetCommand(string query)
    {
        string path = string.Format("/cgi-bin/{0}{1}", CommandNames.GetCommand, query);
        var request = new RequestSettings(_conParams, path);
        request.UpdateHttpParametersString("ipcamera=test");
        var httpWebRequest = WebRequestFactory.CreateGetRequest(request);
        return _requestSender.DownloadString(httpWebRequest);
    }

    /// <summary>
    /// The alarm output's state (as LtvEventOutputsController calls it): asked under the firmware's
    /// AlarmOutputKeys event name (camget's alarm_out.1.enable, else event.alarm.output.status); an empty reply throws.
    /// </summary>
    public string GetAlarmOutputsState()
    {
        var keys = IsFirmwareReady ? AlarmOutputKeys.CameraAlarmOutput : AlarmOutputKeys.ModernAlarmOutput;
        string response = SendGetCommand(keys.EventName);
        if (string.IsNullOrEmpty(response))
            throw new Basic.Device.Alarm.DigitalOutputs.DigitalOutputsControllerException("LTV-T-Series: Ошибка при получении состояний тревожных выходов");
        return response;
    }

    /// <summary>
    /// Проверяет, является ли камера LTV-T-Series. Камера LTV-T-Series поддерживает запросы вида get/camget
    /// и set/camset
    /// </summary>
    /// <returns>Возвращает признак, указывающий, что камера определена как LTV-T-Series</returns>
    private bool CheckFirmwareReady()
    {
        // Sent directly rather than through SendGetCommand, because CommandNames itself depends on
        // this result.
        string response = HttpRequestExecutor.ExecuteGetRequest(_requestSender,
            _conParams, "/cgi-bin/camget?ipcam.system.information.fw_version");
        // No reply means the camget command is unsupported, so the camera falls back to set/get
        // commands.
        if (string.IsNullOrEmpty(response))
        {
            return false;
        }
        var match = Regex.Match(response, "(?<=system\\.information\\.fw_version\":\\[\"ok\",\\s*\").*?(?=\"])");
        return match.Success;
    }

    private CameraCommandNames SelectCommandNames()
    {
        return IsFirmwareReady
            ? CameraCommandNames.CameraCommands
            : CameraCommandNames.DefaultCommands;
    }


    /// <summary>
    /// Ищет mediaPath в строке
    /// </summary>
    /// <param name="str">Строка с ответом камеры</param>
    /// <param name="result">Результат парсинга</param>
    /// <returns>Возвращает признак, указывающий, что запрос возвратил результат</returns>
    internal static bool TryParseMediaPath(string str, out string result)
    {
        result = null;
        if (string.IsNullOrEmpty(str))
        {
            return false;
        }

        Match match = _mediaPathRegex.Match(str);
        if (!match.Success)
            return false;
        // Adds the leading slash that the regex capture leaves out.
        result = string.Format("/{0}", match.Groups["mediaPath"].Value);
        return true;
    }
}
