using System;
using System.Drawing;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz;
using Basic.Device.Ptz.Enums;

/// <summary>
/// Управление поворотом камеры и зумом (PTZ-контроллер)
/// </summary>
internal class PtzController : PtzControllerBase
{
  #region ================================================ Int fields

  /// <summary>
  /// Скорость движения для ContiniousMove (%)
  /// </summary>
  private const int ContinuousMoveSpeed = 63;

  /// <summary>
  /// Скорость зума
  /// </summary>
  private const int ZoomSpeed = 3;

  /// <summary>
  /// Команда непрерывного движения с заданными скоростями
  /// </summary>
  private const string ContinuousMoveCommand = @"pt.action.move.continue={0}%2C{1}";

  /// <summary>
  /// Команда зума в заданном направлении
  /// </summary>
  private const string ZoomCommand = @"lens.zoom_{0}={1}";

  /// <summary>
  /// Останавливает движение камеры
  /// </summary>
  private const string StopCommand = "pt.action.stop=";

  /// <summary>
  /// Выполняет переход на предустановленную (пользователем) позицию
  /// </summary>
  private const string GotoPresetCommand = "pt.preset.goto={0}";

  /// <summary>
  /// Движение PTZ-камеры в заданную точку
  /// </summary>
  private const string ClickOnCenterCommand = "pt.clickoncenter=p{0},{1}";

  /// <summary>
  /// Запускает автофокусировку
  /// </summary>
  private const string AutoFocusCommand = "lens.do_focus=1";

  /// <summary>
  /// Команда фокусировки в заданном направлении
  /// </summary>
  private const string FocusCommand = @"lens.focus_{0}={1}";

  #endregion

  #region ================================================ Private fields

  /// <summary>
  /// Last continuous action started. Stop uses it to pick the matching stop command, and zoom and
  /// focus skip resending when the same action is already running. It is reset to Stop only after a
  /// successful stop.
  /// </summary>
  private PtzAction _currentAction;

  private readonly CameraClient _cameraClient;

  #endregion

  #region ================================================================================================

  public PtzController(ConnectionParameters conParams)
    : base(conParams)
  {
    _cameraClient =
      new CameraClient(conParams, null);
  }

  /// <summary>
  /// Определяет поддерживаемые контроллером возможности и заполняет соответствующий класс
  /// </summary>
  public override void InitCapabilities()
  {
    string model = _cameraClient.GetModelName();
    // PTZ models get pan/tilt in all directions, zoom and MoveTo; focus flags and step directions
    // are left as they are.
    bool isFlir = IsPtzModel(model);
    if (isFlir)
    {
      PtzCapabilities.SupportedContiniousMoveDirections =
        PanTiltDirection.All;
      PtzCapabilities.ContiniousZoomSupports =
        PtzCapabilities.ZoomSupports =
        PtzCapabilities.MoveToSupports = true;
    }
    else
    {
      // Other models cannot pan or tilt but can zoom and focus.
      PtzCapabilities.SupportedContiniousMoveDirections =
      PtzCapabilities.SupportedStepMoveDirections = 0;
      PtzCapabilities.ContiniousZoomSupports =
      PtzCapabilities.ZoomSupports =
      PtzCapabilities.AutoFocusSupports =
      PtzCapabilities.ContiniousFocusSupports =
      PtzCapabilities.ManualFocusSupports = true;
    }
  }

  /// <summary>
  /// Остановка движения PTZ-камеры
  /// </summary>
  public override void Stop()
  {
    // A failed stop leaves _currentAction unchanged, so a retry sends the same stop command.
    string outAnswer = BuildStopCommand(_currentAction);
    string answer = _cameraClient.SendSetCommand(outAnswer);
    if (string.IsNullOrEmpty(answer))
    {
      throw new PtzControllerException("LTV-T-Series: Ошибка при посылке команды на остановку движения");
    }

    _currentAction = PtzAction.Stop;
  }

  /// <summary>
  /// Формирует команду остановки для текущего действия
  /// </summary>
  private static string BuildStopCommand(PtzAction ptzAction)
  {
    string outAnswer;
    switch (ptzAction)
    {
      // Zoom and focus are stopped by resending their start key with 0, e.g. "lens.zoom_in=0". The
      // key must match the one the start method used.
      case PtzAction.FocusFar:    outAnswer = string.Format(FocusCommand, "far",  0); break;
      case PtzAction.FocusNear:   outAnswer = string.Format(FocusCommand, "near", 0); break;
      case PtzAction.ZoomWideAngle:     outAnswer = string.Format(ZoomCommand, "in",   0); break;
      case PtzAction.ZoomNarrowAngle:    outAnswer = string.Format(ZoomCommand, "out",  0); break;
      // Every ContinuousMove records PanLeft, so this case covers any pan/tilt direction and sends
      // zero speeds: "pt.action.move.continue=0%2C0".
      case PtzAction.PanLeft:
        outAnswer = string.Format(ContinuousMoveCommand, 0, 0); 
        break;
      // Stop, and any action not started here, falls back to "pt.action.stop=".
      default:
        outAnswer = StopCommand;                    
        break;
    }

    return outAnswer;
  }

  /// <summary>
  /// Получить имена всех пресетов
  /// </summary>
  public override string[] GetPresetsNames()
  {
    LoadPresets(20);

    return PresetNames;
  }

  /// <summary>
  /// Движение непрерывное (продолжаемое до нажатия Stop)
  /// </summary>
  /// <param name="panSpeed"></param>
  /// <param name="tiltSpeed"></param>
  protected override void ContinuousMove(int panSpeed, int tiltSpeed)
  {
    // Set before sending, so even after a failed move, Stop sends zero speeds.
    _currentAction = PtzAction.PanLeft;

    var xSpeed = ScaleSpeed(panSpeed, ContinuousMoveSpeed, 3, 100, 1, true);
    var ySpeed = ScaleSpeed(tiltSpeed, ContinuousMoveSpeed, 3, 100, 1, true);

    // %2C is an encoded comma; speeds 10 and 20 give "pt.action.move.continue=10%2C20".
    var answer = _cameraClient.SendSetCommand(string.Format(ContinuousMoveCommand, xSpeed, ySpeed));
    if (string.IsNullOrEmpty(answer))
    {
      throw new PtzControllerException("LTV-T-Series: Ошибка при посылке команды ContiniousMove");
    }
  }

  /// <summary>
  /// Приближение (непрерывное - до команды Stop)
  /// </summary>
  protected override void ContinuousZoomIn(int speed)
  {
    // A repeated zoom-in while already zooming in sends nothing.
    if (_currentAction == PtzAction.ZoomWideAngle)
    {
      return;
    }

    // Start commands carry an empty value, e.g. "lens.zoom_in=".
    string answer =
      _cameraClient.SendSetCommand
      (string.Format(ZoomCommand, "in", string.Empty));

    if (string.IsNullOrEmpty(answer))
    {
      throw new PtzControllerException("LTV-T-Series: Ошибка при посылке команды ContiniousZoomIn");
    }

    // Recorded only after the camera replies, so a failed start is retried on the next call.
    _currentAction = PtzAction.ZoomWideAngle;
  }

  /// <summary>
  /// Отдаление (непрерывное - до команды Stop)
  /// </summary>
  protected override void ContinuousZoomOut(int speed)
  {
    if (_currentAction == PtzAction.ZoomNarrowAngle)
    {
      return;
    }

    string answer =
      _cameraClient.SendSetCommand
      (string.Format(ZoomCommand, "out", string.Empty));

    if (string.IsNullOrEmpty(answer))
    {
      throw new PtzControllerException("LTV-T-Series: Ошибка при посылке команды ContiniousZoomOut");
    }

    _currentAction = PtzAction.ZoomNarrowAngle;
  }

  /// <summary>
  /// Фокусировка вдаль (непрерывное - до команды Stop)
  /// </summary>
  protected override void ContinuousFocusFar(int speed)
  {
    if (_currentAction == PtzAction.FocusFar)
    {
      return;
    }

    string answer =
      _cameraClient.SendSetCommand
      (string.Format(FocusCommand, "far", string.Empty));

    if (string.IsNullOrEmpty(answer))
    {
      throw new PtzControllerException("LTV-T-Series: Ошибка при посылке команды ContiniousFocusFar");
    }

    _currentAction = PtzAction.FocusFar;
  }

  /// <summary>
  /// Фокусировка вблизи (непрерывное - до команды Stop)
  /// </summary>
  protected override void ContinuousFocusNear(int speed)
  {
    if (_currentAction == PtzAction.FocusNear)
    {
      return;
    }

    string answer =
      _cameraClient.SendSetCommand
      (string.Format(FocusCommand, "near", string.Empty));

    if (string.IsNullOrEmpty(answer))
    {
      throw new PtzControllerException("LTV-T-Series: Ошибка при посылке команды ContiniousFocusNear");
    }

    _currentAction = PtzAction.FocusNear;
  }

  /// <summary>
  /// Установка в пресет (заранее заданные параметры PTZ-камеры)
  /// </summary>
  /// <param name="presetIndex"></param>
  public override void SetPresetPosition(int presetIndex)
  {
    // Preset indices are zero-based here and one-based on the camera: index 0 sends
    // "pt.preset.goto=1".
    string answer =
      _cameraClient.SendSetCommand
      (string.Format(GotoPresetCommand, (presetIndex + 1)));

    if (string.IsNullOrEmpty(answer))
    {
      throw new PtzControllerException("LTV-T-Series: Ошибка при вызове пресета");
    }
  }

  /// <summary>
  /// Нацелить, перенацелить прибор на точку сцены
  /// </summary>
  /// <param name="targetPoint">Целевые координаты на экране</param>
  /// <param name="targetSize">Размеры экрана</param>
  public override void MoveTo(Point targetPoint, Size targetSize)
  {
    // Screen coordinates are sent as given: point (320, 240) yields "pt.clickoncenter=p320,240".
    string answer =
      _cameraClient.SendSetCommand
      (string.Format(ClickOnCenterCommand, targetPoint.X, targetPoint.Y));

    if (string.IsNullOrEmpty(answer))
    {
      throw new PtzControllerException("LTV-T-Series: Ошибка при вызове команды MoveTo");
    }
  }

  public override void SetAutoFocus()
  {
    string answer = _cameraClient.SendSetCommand(
      AutoFocusCommand);
    if (string.IsNullOrEmpty(answer))
    {
      throw new PtzControllerException("LTV-T-Series: Ошибка при вызове команды SetAutoFocus");
    }
  }

  private bool IsPtzModel(string model)
  {
    // Case-insensitive substring check, plus the "LTV CNT" token. The same two substrings select
    // the smaller sound codec size in CameraClient.
    if (model.IndexOf("ISDNO18", StringComparison.InvariantCultureIgnoreCase) != -1 ||
        model.IndexOf("ISDNI10", StringComparison.InvariantCultureIgnoreCase) != -1 ||
        NumberParser.ContainsToken(model, "LTV CNT"))
      return true;

    return false;
  }

  #endregion
}
