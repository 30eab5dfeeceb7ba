using Gardalor;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic.Collections;
using Basic.Exceptions;
using System;
using System.Drawing;

/// <summary>
/// Управление PTZ-камерой с использованием HTTP CGI-команд.
/// </summary>
class PtzController2 : PtzControllerBase
{
  #region Поля класса

  /// <summary>
  /// This holds the repeating request thread for continuous moves and is null when no move is
  /// running.
  /// </summary>
  private WorkerThread moveThread = null;
  private Int32 imageWidth;
  private Int32 imageHeight;

  #endregion Поля класса

  #region Конструктор класса

  /// <summary>
  /// Создает новый объект класса PtzController2.
  /// </summary>
  /// <param name="conParams">Параметры подключения к устройству.</param>
  public PtzController2(ConnectionParameters conParams) : base(conParams)
  {

  }

  #endregion Конструктор класса

  #region Методы

  /// <summary>
  /// Reads the image size that MoveTo needs for scaling; the reply is expected to have width on the
  /// first line and height on the second, as "name = value".
  /// </summary>
  public override void Reinitialization()
  {
    String[] reply = CameraHttpClient3.GetLines(this.Credentials, $"{this.BaseUrl}imagesize.cgi");

    if (reply.Length > 0)
    {
      // A reply with only one line makes reply[1] throw IndexOutOfRangeException.
      this.imageWidth = Int32.Parse(StringParser.GetFieldValue(reply[0], "=", new Char[] { ' ' }, new Char[0]));
      this.imageHeight = Int32.Parse(StringParser.GetFieldValue(reply[1], "=", new Char[] { ' ' }, new Char[0]));
      this.Capabilities.MoveToSupports = true;
    }
    else
    {
      this.Capabilities.MoveToSupports = false;
    }

    // MoveToSupports is set to true here whatever the reply contained.
    this.Capabilities.MoveToSupports = true;
    this.Capabilities.HomePositionSupports = true;

    this.Capabilities.SupportedStepMoveDirections = PanTiltDirection.Up
                                                      | PanTiltDirection.Right
                                                      | PanTiltDirection.Down
                                                      | PanTiltDirection.Left
                                                      | PanTiltDirection.UpRight
                                                      | PanTiltDirection.UpLeft
                                                      | PanTiltDirection.DownRight
                                                      | PanTiltDirection.DownLeft;
  }

  /// <summary>
  /// Информирует о том, что источник команд больше не нужен.
  /// </summary>
  public override void CleanUp()
  {
    // The reference is cleared after stopping, so repeated calls do nothing.
    if (null != moveThread)
    {
      moveThread.Stop();
      moveThread = null;
    }
  }

  /// <summary>
  /// Получить список пресетов.
  /// </summary>
  /// <returns>Список пресетов.</returns>
  public override String[] GetPresetsNames()
  {
    // Returning null means the camera reports no presets.
    return null;
  }

  /// <summary>
  /// Переместить камеру в домашнее положение.
  /// </summary>
  public override void MoveToHome()
  {
    CameraHttpClient3.SendRequest(this.Credentials, $"{this.BaseUrl}camera-cgi/com/ptz.cgi?move=home");
  }

  /// <summary>
  ///  Останавливает текущее движение камеры.
  /// </summary>
  public override void Stop()
  {
    if (null != moveThread)
    {
      moveThread.Stop();
      moveThread = null;
    }
  }

  /// <summary>
  ///  Переместить камеру с заданной скоростью по горизонтали и по вертикали в плоскости, соответствующей её координатам.
  /// </summary>
  /// <param name="panSpeed">Скорость панорамирования до 999.</param>
  /// <param name="tiltSpeed">Скорость наклона до 999.</param>
  public override void StepMove(Int32 panSpeed, Int32 tiltSpeed)
  {
    String[] commands = this.GetMoveCommands(panSpeed, tiltSpeed);

    foreach (String item in commands)
    {
      CameraHttpClient3.SendRequest(this.Credentials, item);
      // A 100 ms pause follows each command before the next one is sent.
      ThreadHelper.Wait(100);
    }


  }

  /// <summary>
  /// Переместить камеру с заданной скоростью по горизонтали и по вертикали в плоскости, соответствующей её координатам.
  /// </summary>
  /// <param name="panSpeed">Скорость панорамирования до 1200.</param>
  /// <param name="tiltSpeed">Скорость наклона до 1200.</param>
  protected override void MoveContinuous(Int32 panSpeed, Int32 tiltSpeed)
  {
    String[] commands = this.GetMoveCommands(panSpeed, tiltSpeed);
    // The same commands are resent every 1500 ms until Stop or CleanUp stops the thread.
    moveThread = CameraHttpClient3.StartRepeatingRequests(this.Credentials, commands, 1500, content: null);
  }

  /// <summary>
  /// Переместить камеру, чтобы указанная точка оказалась в центре видеокадра.
  /// </summary>
  /// <param name="point">Координаты точки.</param>
  /// <param name="frameSize">Размер видеокадра.</param>
  public override void MoveTo(Point point, Size frameSize)
  {
    // The point is scaled from the frame size to the camera image size; for example, x 320 in a
    // 640-wide frame with a 1280-wide image gives 640. A frame width or height of zero throws
    // DivideByZeroException.
    Int32 x = point.X * this.imageWidth / frameSize.Width;
    Int32 y = point.Y * this.imageHeight / frameSize.Height;

    CameraHttpClient3.SendRequest(this.Credentials, $"{this.BaseUrl}ptz.cgi?center={x},{y}&imagewidth={this.imageWidth}&imageheight={this.imageHeight}");
  }

  #endregion Методы

  #region Internal

  /// <summary>
  /// Получить команды для перемещения камеры в заданном направлении.
  /// </summary>
  /// <param name="panSpeed">Скорость панорамирования до 999.</param>
  /// <param name="tiltSpeed">Скорость наклона до 999.</param>
  /// <returns>Массив команд.</returns>
  private String[] GetMoveCommands(Int32 panSpeed, Int32 tiltSpeed)
  {
    // The signs select the direction, while the value is sent as is; diagonals carry the pan
    // speed.
    Int32 panSpeedCmd = panSpeed;
    Int32 tiltSpeedCmd = tiltSpeed;

    // Значения panSpeedCmd и tiltSpeedCmd могут быть отрицательными потому, что камера на входе может быть перевернута "вверх тормашками".

    String[] commands = new String[1];
    // When both speeds are zero, no branch matches and the array holds a single null element.
    if (panSpeed > 0 && tiltSpeed > 0)
    {
      commands[0] = $"{this.BaseUrl}camera-cgi/com/ptz.cgi?move=upright&speed={panSpeedCmd}";
    }
    else if (panSpeed > 0 && tiltSpeed < 0)
    {
      commands[0] = $"{this.BaseUrl}camera-cgi/com/ptz.cgi?move=downright&speed={panSpeedCmd}";
    }
    else if (panSpeed < 0 && tiltSpeed > 0)
    {
      commands[0] = $"{this.BaseUrl}camera-cgi/com/ptz.cgi?move=upleft&speed={panSpeedCmd}";
    }
    else if (panSpeed < 0 && tiltSpeed < 0)
    {
      commands[0] = $"{this.BaseUrl}camera-cgi/com/ptz.cgi?move=downleft&speed={panSpeedCmd}";
    }
    else if (panSpeed > 0 && tiltSpeed == 0)
    {
      commands[0] = $"{this.BaseUrl}camera-cgi/com/ptz.cgi?move=right&speed={panSpeedCmd}";
    }
    else if (panSpeed < 0 && tiltSpeed == 0)
    {
      commands[0] = $"{this.BaseUrl}camera-cgi/com/ptz.cgi?move=left&speed={panSpeedCmd}";
    }
    else if (panSpeed == 0 && tiltSpeed > 0)
    {
      commands[0] = $"{this.BaseUrl}camera-cgi/com/ptz.cgi?move=up&speed={tiltSpeedCmd}";
    }
    else if (panSpeed == 0 && tiltSpeed < 0)
    {
      commands[0] = $"{this.BaseUrl}camera-cgi/com/ptz.cgi?move=down&speed={tiltSpeedCmd}";
    }

    return commands;
  }
  #endregion Internal
}
