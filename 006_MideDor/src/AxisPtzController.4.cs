using Gardalor.IpDevices;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Объект используется для управления поворотом видеокамеры
/// </summary>
internal class AxisPtzController : PtzControllerBase
{
    /// <summary>
    /// Параметры подключения к серверу устройства
    /// </summary>
    private readonly ConnectionParameters _conParams;

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="conParams">Параметры подключения к серверу устройства</param>
    public AxisPtzController(ConnectionParameters conParams)
        : base(conParams)
    {
        _conParams = conParams;
    }

    /// <summary>
    /// Возвращает список имен пресетов
    /// </summary>
    /// <returns>Список имен пресетов</returns>
    public override string[] GetPresetsNames()
    {
        // Presets are not offered, and callers receive null rather than an empty array.
        return null;
    }

    /// <summary>
    /// Загружает возможности поворотного механизма
    /// </summary>
    public override void LoadCapabilities()
    {
        // Only optics are controlled: zoom and focus are reported, and pan and tilt directions are
        // none.
        PtzCapabilities.ZoomSupports = PtzCapabilities.ManualFocusSupports = PtzCapabilities.AutoFocusSupports = true;
        PtzCapabilities.SupportedContiniousMoveDirections = PtzCapabilities.SupportedStepMoveDirections = PanTiltDirection.None;
    }

    /// <summary>
    /// Команда для фокусировки на объекте на удалении
    /// </summary>
    /// <param name="value">STEPS look to The FOCUS tag in the xml file
    /// </param>
    public override void FocusFar(int value)
    {
        // The value only selects the step size: below 30 sends a small step, 30 and above a big
        // step. The same threshold applies to the other step commands.
        SendCommand("/axis-cgi/opticssetup.cgi?rfocus=" + (value < 30 ? "+minstep" : "+bigstep"));
    }

    /// <summary>
    /// Команда для фокусировки на объекте вблизи
    /// </summary>
    /// <param name="value">STEPS look to The FOCUS tag in the xml file
    /// </param>
    public override void FocusNear(int value)
    {
        SendCommand("/axis-cgi/opticssetup.cgi?rfocus=" + (value < 30 ? "-minstep" : "-bigstep"));
    }

    /// <summary>
    /// Команда для зума на объектив, приближение
    /// </summary>
    /// <param name="value">steps look to The ZOOM tag in the xml file
    /// </param>
    public override void StepZoomIn(int value)
    {
        SendCommand("/axis-cgi/opticssetup.cgi?rzoom=" + (value < 30 ? "+minstep" : "+bigstep"));
    }

    /// <summary>
    /// Команда для зума от объектива, удаление
    /// </summary>
    /// <param name="value">STEPS look to The ZOOM tag in the xml file
    /// </param>
    public override void StepZoomOut(int value)
    {
        SendCommand("/axis-cgi/opticssetup.cgi?rzoom=" + (value < 30 ? "-minstep" : "-bigstep"));
    }

    /// <summary>
    /// Установка режима - автофокус объектива
    /// </summary>
    public override void SetAutoFocus()
    {
        SendCommand("/axis-cgi/opticssetup.cgi?autofocus=perform");
    }

    /// <summary>
    /// Отправляет команду камере
    /// </summary>
    /// <param name="command">Команда</param>
    private void SendCommand(string command)
    {
        RequestSettings request = new RequestSettings(_conParams, command);
        System.Net.WebRequest req = WebRequestFactory.CreateGetRequest(request);
        // The response text is ignored; only the request is sent.
        CgiRequestExecutor.GetResponseAsString(req, null, null, null);
    }
}
