using System.Collections.Generic;
using System.Text.RegularExpressions;

using Gardalor.Exceptions;
using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.Panasonic.Models.Panasonic_iPro.Video;

/// <summary>
///     Команды для камер, совместимых с моделью iPro.
/// </summary>
internal class CommonCameraCommands
{
    #region Static Constants

    private static readonly CgiWebClient HttpCommandSender = new CgiWebClient();

    /// <summary>
    /// Singleline lets ".*" cross line breaks, so both keys are found even when they sit on
    /// different lines of the response.
    /// </summary>
    private static readonly Regex _IProPanoramicModeRegex = new Regex(
        @"Fisheye_ImageMode=(?<imagePattern>\w+).*Fisheye_UpsideDown=(?<layout>\w+)",
        RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    ///     Количество выполняемых команд смены режима для каждого адреса камеры.
    /// </summary>
    private static readonly Dictionary<string, int> _ipAddresses = new Dictionary<string, int>();

    /// <summary>
    ///     Для синхронизации доступа нескольких потоков к счетчику команд.
    /// </summary>
    private static readonly object _lockObject = new object();

    #endregion

    #region Fields

    private readonly ConnectionParameters _conParams;

    #endregion

    #region Public Methods and Operators

    public CommonCameraCommands(ConnectionParameters conParams)
    {
        this._conParams = conParams;
    }

    #endregion

    #region Methods

    /// <summary>
    /// The caller must hold _lockObject, because the dictionary is static and shared by every
    /// instance with the same address.
    /// </summary>
    private void AddCommandToDictionary()
    {
        if (_ipAddresses.ContainsKey(this._conParams.Address))
        {
            _ipAddresses[this._conParams.Address]++;
        }
        else
        {
            _ipAddresses.Add(this._conParams.Address, 1);
        }
    }

    /// <summary>
    /// This releases the slot taken by ChangePanoramicMode. Until it is called, the count for this
    /// address stays above zero and later mode changes for it are skipped.
    /// </summary>
    public void DecrementUsage()
    {
        lock (_lockObject)
        {
            if (_ipAddresses.ContainsKey(this._conParams.Address))
            {
                _ipAddresses[this._conParams.Address]--;
            }
        }
    }

    /// <exception cref = "NetworkException">В случае проблем с сетью.</exception>
    /// <exception cref = "CameraResponseException">В случае ошибки отправки команды.</exception>
    public void ChangePanoramicMode(PanoramicMode newPanoramicMode)
    {
        lock (_lockObject)
        {
            // The count goes up even when the method returns early, so each call needs a matching
            // DecrementUsage.
            this.AddCommandToDictionary();

            // Если фрагменты ответов от камеры смешиваются, то мы врятли сможем распарсить корректный ответ
            // Значит, можем сменить режим панорамной развертки неправильно.
            // Лучше просто прекратим выполнение метода в таком случае.
            if (_ipAddresses[this._conParams.Address] > 1)
            {
                Logger.Warning("Невозможно изменить режим панорамной развертки");
                return;
            }
        }

        // getuid - iPro-подобные камеры (G3 и G4 серии). Пример: WV-S1531.
        // getinfo - QuadLine камера. 
        string cameraResponse = HttpRequestExecutor.ExecuteGetRequest(
            HttpCommandSender, this._conParams, "/cgi-bin/getuid?FILE=2");
        // A null result means the getuid response lacked the fisheye keys, and the getinfo form is
        // tried next.
        PanoramicMode currentPanoramicMode = this.ParsePanoramicModeFromCommonCameras(cameraResponse);

        // Если текущий режим панорамной развертки равен требуемому, то нет смысла что либо делать.
        if (object.Equals(currentPanoramicMode, newPanoramicMode))
        {
            return;
        }

        // Если текущий режим знаком, то, скорее всего, это iPro камера.
        if (currentPanoramicMode != null)
        {
            // Параметры для изменения режима панорамной развертки iPro-подобных камер.
            this.SetPanoramicMode(newPanoramicMode, "set_imgmode?");
            return;
        }

        // This is the fallback for cameras that answer getinfo rather than getuid.
        cameraResponse = HttpRequestExecutor.ExecuteGetRequest(
            HttpCommandSender, this._conParams, "/cgi-bin/getinfo?FILE=1");
        currentPanoramicMode = this.ParsePanoramicModeFromCommonCameras(cameraResponse);

        // Если текущий режим панорамной развертки равен требуемому, то нет смысла что либо делать.
        if (object.Equals(currentPanoramicMode, newPanoramicMode))
        {
            return;
        }

        // This command differs from the getuid branch only by its prefix; SetPanoramicMode appends
        // the common tail.
        this.SetPanoramicMode(newPanoramicMode, "setdata?img_mode=9m&");
    }

    /// <exception cref = "NetworkException">В случае проблем с сетью.</exception>
    /// <exception cref = "CameraResponseException">В случае ошибки отправки команды.</exception>
    private void SetPanoramicMode(PanoramicMode panoramicMode, string cameraSpecificCommand)
    {
        var ipro = panoramicMode as PanasonicIProPanoramicMode;
        var panoramicModeAreaNumber = panoramicMode as PanoramicModeAreaNumber;

        // Any area-number mode is sent as the fixed 4stream/ceiling pattern.
        if (panoramicModeAreaNumber != null)
        {
            ipro = new PanasonicIProPanoramicMode(null, "4stream", "ceiling");
        }

        // Mode types other than these two send nothing.
        if (ipro == null)
        {
            return;
        }

        // Example: prefix "set_imgmode?" with 4stream and ceiling gives
        // "/cgi-bin/set_imgmode?img_pattern=4stream&layout=ceiling".
        string cameraCommand = string.Format(
            "/cgi-bin/{2}img_pattern={0}&layout={1}", ipro.ImagePattern, ipro.Layout, cameraSpecificCommand);

        HttpRequestExecutor.ExecuteGetRequest(HttpCommandSender, this._conParams, cameraCommand);
    }

    /// <summary>
    /// With no regex match both groups are empty strings, and the result is whatever
    /// GetPanoramicMode returns for empty values.
    /// </summary>
    internal PanoramicMode ParsePanoramicModeFromCommonCameras(string response)
    {
        Match match = _IProPanoramicModeRegex.Match(response);

        string imagePattern = match.Groups["imagePattern"].Value;
        string layout = match.Groups["layout"].Value;

        return PanasonicIProPanoramicMode.GetPanoramicMode(imagePattern, layout);
    }

    #endregion
}
