/*
 * Holds connection settings, capability flags and motion state shared by PTZ drivers, and routes
 * continuous pan-tilt, zoom and focus requests to overridable hooks. The constructors that take
 * ConnectionParameters or raw address fields all lead into Initialize, which sets host,
 * credentials, channel and HTTP port. A Continious* call with speed zero goes to the matching
 * private Stop* helper. Any other speed calls the protected *Continuous hook and then sets the
 * volatile moving flag, so the flag is raised only if the hook returned without throwing. A Stop*
 * helper calls its Reset* hook and clears the flag only when that motion is marked moving and the
 * capabilities report support for it.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Net;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

using SupportedMoveDirections = Gardalor.IpDevices.PTZ.PanTiltDirection;

/// <summary>
/// Эмуляция работы PTZ-контроллера при использовании пакетной передачи команд.
/// </summary>
public abstract class PtzControllerBase : IPtzController, IPtzControllerV32
{
    /// <summary>
    /// Stays null unless InitPresetNames or a subclass assigns it.
    /// </summary>
    protected string[] PresetNames;

    /// <summary>
    /// Set only by the ConnectionParameters constructor; the constructors taking raw address
    /// strings leave it null.
    /// </summary>
    protected ConnectionParameters ConParams;

    /// <summary>
    /// Raised after MoveContinuous returns and cleared only by StopPanTilt; volatile so each read
    /// sees the latest write from any thread.
    /// </summary>
    private volatile bool _isPanTiltMoving;

    /// <summary>
    /// Shared by zoom in and zoom out, so a change of direction without a zero speed in between
    /// keeps it raised and one later zero clears it.
    /// </summary>
    private volatile bool _isZoomMoving;

    /// <summary>
    /// Shared by focus near and focus far in the same way as the zoom flag.
    /// </summary>
    private volatile bool _isFocusMoving;

    #region Свойства, реализующие реализацию интерфейса IPtzController.

    public Guid ChannelId { get; set; }

    public string Address { get; set; }

    /// <summary>
    /// Initialize stores the HTTP port here: an explicit nonzero port argument, else the port
    /// parsed from the address, else defaultPort, else 80.
    /// </summary>
    public int ChannelIndex { get; set; }

    /// <summary>
    /// Initialize assigns it only when a channel number is given, which is also what makes
    /// IsMultiChannel true.
    /// </summary>
    public int ChannelNumber { get; set; }

    /// <summary>
    /// Built in Initialize from the login and password as passed.
    /// </summary>
    public NetworkCredential Credentials { get; set; }

    public bool IsMultiChannel { get; set; }

    /// <summary>
    /// Comes from conParams.IsNarrow; the constructors taking raw address strings pass false.
    /// </summary>
    public bool IsNarrow { get; set; }

    #endregion Свойства, реализующие реализацию интерфейса IPtzController.


    #region Дополнительные свойства задающие какие-либо параметры конкретной эмуляции работы PTZ-контроллера.

    /// <summary>
    /// Указывает, используется ли IPv6 для связи с устройством.
    /// </summary>
    public bool IsIpv6Enabled { get; set; }

    #endregion Дополнительные свойства задающие какие-либо параметры конкретной эмуляции работы PTZ-контроллера.


    #region Свойства, описывающие операции PTZ-контроллера.

    /// <summary>
    /// Возвращает признак выполнения непрерывной операции Pan-Tilt.
    /// </summary>
    protected bool IsPanTiltMoving { get { return _isPanTiltMoving; } }

    /// <summary>
    /// Возвращает признак выполнения непрерывной операции Zoom.
    /// </summary>
    protected bool IsZoomMoving { get { return _isZoomMoving; } }

    /// <summary>
    /// Возвращает признак выполнения непрерывной операции Focus.
    /// </summary>
    protected bool IsFocusMoving { get { return _isFocusMoving; } }

    #endregion Свойства, описывающие операции PTZ-контроллера.


    #region Поля и их свойства-обертки, используемые при выполнении операций PTZ-контроллера.

    /// <summary>
    /// Возвращает объект выполняющий http-команды для получения прямой реакции от энкодера.
    /// </summary>
    protected readonly ICgiCommandExecutor CgiExecutor = new CgiWebClient();

    /// <summary>
    /// Возможности PTZ-контроллера.
    /// </summary>
    protected PtzCapabilities Capabilities = new PtzCapabilities();

    #region Поля и их свойства, описывающие адрес устройства.

    private string _host;

    /// <summary>
    /// Only Initialize sets it, with the address string as given, so it may still carry a port;
    /// Address holds only the parsed IP part.
    /// </summary>
    protected string Host
    {
      get { return _host; }
      private set { _host = value; }
    }

    protected string BaseUrl
    {
      get { return string.Format("http://{0}/", Host); }
    }

    #endregion Поля и их свойства, описывающие адрес устройства.

    #region Поля, используемые при преобразовании скоростей.

    /// <summary>
    /// ScaleSpeed calls SetRange on this one instance before each mapping, so the target range it
    /// holds is whatever the most recent call set.
    /// </summary>
    private readonly RangeMapper2 _speedMapper = new RangeMapper2(100d, 0d);

    #endregion Поля, используемые при преобразовании скоростей.

    #endregion Поля и их свойства-обертки, используемые при выполнении операций PTZ-контроллера.

    /// <summary>
    /// Does not call Initialize, so Host, Credentials, Address and ChannelIndex keep their defaults
    /// and ConParams stays null.
    /// </summary>
    [Obsolete("Используй конструктор с ConnectionParameters")]
    protected PtzControllerBase()
    {
    }

    protected PtzControllerBase(ConnectionParameters conParams)
    {

      CgiExecutor = new CgiWebClient();

      Capabilities = new PtzCapabilities();

      _speedMapper = new RangeMapper2(100d, 0d);

      // Kept for subclasses that need settings beyond those Initialize copies into properties.
      ConParams = conParams;

      int? channelIndex = null;

      // A channel number is passed only for multi-channel servers, so IsMultiChannel ends up true
      // exactly when conParams.IsMultiChannelServer is.
      if (conParams.IsMultiChannelServer)
        channelIndex = conParams.ChannelNum;

      // Both port arguments are null, so ChannelIndex is taken from the address or falls back to
      // 80.
      Initialize(conParams.Id, conParams.Address, conParams.Login,
                                             conParams.Password, channelIndex, null, null, isNarrow: conParams.IsNarrow, isIpv6Enabled: conParams.IsIpv6Enabled);
    }

    /// <summary>
    /// Runs the ConnectionParameters constructor first, then replaces the default CgiWebClient with
    /// the supplied executor.
    /// </summary>
    protected PtzControllerBase(ConnectionParameters conParams, ICgiCommandExecutor cgiCommandExecutor)
      : this(conParams)
    {
      CgiExecutor = cgiCommandExecutor;
    }

    [Obsolete("Устарело от 09.12.2013. Используй конструктор с ConnectionParameters", false)]
    protected PtzControllerBase(string cameraAddress, string userName, string userPassword)
    {
      // No channel number is passed, so IsMultiChannel is false and ChannelId is Guid.Empty.
      Initialize(Guid.Empty, cameraAddress, userName, userPassword, null, null, null, false, false);
    }

    [Obsolete("Устарело от 09.12.2013. Используй конструктор с ConnectionParameters", false)]
    protected PtzControllerBase(string cameraAddress, string userName, string userPassword, Guid channelId, int? channelNumber = default(int?), int? defaultPort = default(int?), int? port = default(int?))
    {
      // A non-null channelNumber makes the controller multi-channel; a nonzero port overrides any
      // port written in cameraAddress.
      Initialize(channelId, cameraAddress, userName, userPassword, channelNumber, defaultPort, port, false, false);
    }

    private void Initialize(Guid channelId, string address, string login, string password, int? channelNumber,
                                                        int? defaultPort, int? port, bool isNarrow, bool isIpv6Enabled)
    {

      // Assignment order only matters for the port part below, which returns early and must
      // therefore come last.
      ChannelId = channelId;

      // IP-адрес устройства
      Host = address;

      // Имя и пароль учетной записи
      Credentials = new NetworkCredential(login, password);

      // Получаем идентификатор IP-адреса устройства
      Address = AddressParser.GetAddressPart(address, AddressPart.IpAddress, address);

      IsNarrow = isNarrow;

      // Указывает используется ли IP-v6 для связи с устройством

            IsIpv6Enabled = isIpv6Enabled;

      // Номер канала на PTZ-концентраторе.
      IsMultiChannel = channelNumber != null;
      // When no channel number is given, ChannelNumber keeps its existing value.
      if (channelNumber != null)
        ChannelNumber = channelNumber.Value;

      // Номер HTTP-порта для связи с PTZ-устройством

      if (port != null && port != 0)
      {
        ChannelIndex = port.Value;
        // Returning here skips address parsing, so with port 8080 and an address whose port part
        // is 81, ChannelIndex becomes 8080.
        return;
      }

      var munAddrTemp = AddressParser.GetAddressPart(address, AddressPart.Port, null);
      int httpPort;
      // When the port part comes back null or empty, defaultPort is used if given, otherwise 80.
      if (string.IsNullOrEmpty(munAddrTemp))
        httpPort = defaultPort != null ? defaultPort.Value : 80;
      else if (!int.TryParse(munAddrTemp, out httpPort))
      {
        // Unparsable port text such as "abc" falls back exactly like a missing port, to
        // defaultPort or 80, and is also logged as an error.
        httpPort = defaultPort != null ? defaultPort.Value : 80;
        LogFacade.LogErrorMessage(string.Format("Can't parse HTTP port for PTZ from - {0}. Using default HTTP port", address), "{9DF355F4-3E30-4CF9-B7E8-EE9996E35AA0}");
      }

      // Reached only from the parsed or default branches; TryParse leaves no other path.
      ChannelIndex = httpPort;
    }



    #region Реализация методов интерфейса IPtzController.

    /// <summary>
    /// Returns the Capabilities field, which StopPanTilt, StopZoom and StopFocus read to decide
    /// whether a Reset* hook runs.
    /// </summary>
    public PtzCapabilities GetCapabilities()
    {
      return Capabilities;
    }

    /// <summary>
    /// Empty in this class; PtzEmulationController overrides it to create its command queue and
    /// sender thread.
    /// </summary>
    public virtual void Reinitialization()
    {
    }

    /// <summary>
    /// Empty here; PtzEmulationController overrides it to stop its sender thread.
    /// </summary>
    public virtual void CleanUp()
    {
    }

    /// <summary>
    /// This member and the others below that throw NotImplementedException must be overridden by
    /// any driver that offers the operation; otherwise a caller gets the exception.
    /// </summary>
    public virtual void SetPresetPosition(int presetIndex)
    {
      throw new NotImplementedException();
    }

    public virtual void MoveToHome()
    {
      throw new NotImplementedException();
    }

    public virtual void StepMove(int panSpeed, int tiltSpeed)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Each helper returns early when its motion is not marked moving, so Stop on an idle device
    /// calls no Reset* hook.
    /// </summary>
    public virtual void Stop()
    {
      StopPanTilt();
      StopZoom();
      StopFocus();
    }

    public virtual void ContiniousMove(int panSpeed, int tiltSpeed)
    {
      // Only the pair (0, 0) means stop; a pair with one nonzero axis, such as (0, 5), still goes
      // to MoveContinuous.
      if ((panSpeed == 0) && (tiltSpeed == 0))
      {
        StopPanTilt();
        return;
      }

      MoveContinuous(panSpeed, tiltSpeed);
      // Set after the hook so an exception from MoveContinuous leaves the flag unchanged.
      _isPanTiltMoving = true;
    }

    public virtual void ContiniousZoomIn(int speed)
    {
      if (speed == 0)
      {
        StopZoom();
        return;
      }

      // The speed reaches the hook unchanged; any scaling to the device range is up to the
      // override, for instance through ScaleSpeed.
      ZoomInContinuous(speed);
      _isZoomMoving = true;
    }

    public virtual void ContiniousZoomOut(int speed)
    {
      if (speed == 0)
      {
        StopZoom();
        return;
      }

      // Raises the same flag as zoom in, so StopZoom treats both directions alike.
      ZoomOutContinuous(speed);
      _isZoomMoving = true;
    }

    public virtual void ContiniousFocusNear(int speed)
    {
      if (speed == 0)
      {
        StopFocus();
        return;
      }

      // Focus near and focus far share one flag and one ResetFocus hook.
      FocusNearContinuous(speed);
      _isFocusMoving = true;
    }

    public virtual void ContiniousFocusFar(int speed)
    {
      if (speed == 0)
      {
        StopFocus();
        return;
      }

      FocusFarContinuous(speed);
      _isFocusMoving = true;
    }

    public virtual void StepZoomIn(int step)
    {
      throw new NotImplementedException();
    }

    public virtual void StepZoomOut(int step)
    {
      throw new NotImplementedException();
    }

    public virtual double GetMaxZoomFactor()
    {
      throw new NotImplementedException();
    }

    public virtual double GetCurrentZoomFactor()
    {
      throw new NotImplementedException();
    }

    public virtual void SetZoomFactor(double factor)
    {
      throw new NotImplementedException();
    }

    public virtual void ZoomTele()
    {
      throw new NotImplementedException();
    }

    public virtual void ZoomWide()
    {
      throw new NotImplementedException();
    }

    public virtual void MoveTo(Point point, Size frameSize)
    {
      throw new NotImplementedException();
    }

    public virtual void ShowRect(Rectangle rect, Size frameSize)
    {
      throw new NotImplementedException();
    }

    public virtual void SetAutoFocus()
    {
      throw new NotImplementedException();
    }

    public virtual void FocusFar(int step)
    {
      throw new NotImplementedException();
    }

    public virtual void FocusNear(int step)
    {
      throw new NotImplementedException();
    }

    public virtual void SetAutoIris()
    {
      throw new NotImplementedException();
    }

    public virtual void IrisOpen(int step)
    {
      throw new NotImplementedException();
    }

    public virtual void IrisClose(int step)
    {
      throw new NotImplementedException();
    }

    public virtual void ContiniousIrisOpen(int speed)
    {
      throw new NotImplementedException();
    }

    public virtual void ContiniousIrisClose(int speed)
    {
      throw new NotImplementedException();
    }

    public virtual void TurnOnInfraredLight()
    {
      throw new NotImplementedException();
    }

    public virtual void TurnOffInfraredLight()
    {
      throw new NotImplementedException();
    }

    public virtual void TurnOnWiper()
    {
      throw new NotImplementedException();
    }

    public virtual void TurnOffWiper()
    {
      throw new NotImplementedException();
    }

    public virtual void RunWasher()
    {
      throw new NotImplementedException();
    }

    public virtual void SetRelativeCamerasPosition(int panRelativePositionInDegrees, int tiltRelativePositionInDegrees,
                                                   double zoomRelativeFactor)
    {
      throw new NotImplementedException();
    }

    public virtual void SetAbsolutePosition(int panAbsolutePositionInDegrees, int tiltAbsolutePositionInDegrees,
                                            int zoomAbsoluteFactor)
    {
      throw new NotImplementedException();
    }

    public virtual AbsoluteCameraPosition GetAbsolutePosition()
    {
      throw new NotImplementedException();
    }

    public virtual void TurnOnBlackAndWhiteMode()
    {
      throw new NotImplementedException();
    }

    public virtual void TurnOffBlackAndWhiteMode()
    {
      throw new NotImplementedException();
    }

    public virtual void TurnOnBackLightMode()
    {
      throw new NotImplementedException();
    }

    public virtual void TurnOffBackLightMode()
    {
      throw new NotImplementedException();
    }
    #endregion Реализация методов интерфейса IPtzController.


    #region Методы, определяющие специфическую для каждой эмуляции реализацию интерфейса IPtzController.

    /// <summary>
    /// Called by ContiniousMove with the caller's speeds; a driver whose capabilities advertise
    /// continuous pan-tilt must override it or every nonzero move throws.
    /// </summary>
    protected virtual void MoveContinuous(int panSpeed, int tiltSpeed)
    {
      throw new NotImplementedException();
    }

    protected virtual void ZoomInContinuous(int speed)
    {
      throw new NotImplementedException();
    }

    protected virtual void ZoomOutContinuous(int speed)
    {
      throw new NotImplementedException();
    }

    protected virtual void FocusNearContinuous(int speed)
    {
      throw new NotImplementedException();
    }

    protected virtual void FocusFarContinuous(int speed)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// The Reset* hooks do nothing by default, so a driver that leaves them alone only has its
    /// moving flag cleared on stop.
    /// </summary>
    protected virtual void ResetPanTilt()
    {

    }

    protected virtual void ResetZoom()
    {

    }

    protected virtual void ResetFocus()
    {

    }

    #endregion Методы, определяющие специфическую для каждой эмуляции реализацию интерфейса IPtzController.


    #region Вспомогательные методы.

    [Obsolete("Устарело от 25.03.2015. Используй GetCamSpeed", false)]
    protected int ConvertCamSpeed(int speed, int camMinSpeed, int camMaxSpeed, int maxSpeed = 100, int minSpeed = 1,
                                                        bool keepSign = false)
    {
      // RangeMapper.MapRange (in the deprecated MacroscopSDK.cs, which is not built) is the same map as RangeMapper2.ToTarget.
      int result = (int)Math.Round(RangeMapper2.ToTarget(keepSign ? Math.Abs(speed) : speed, minSpeed, maxSpeed, camMaxSpeed, camMinSpeed));
      // With keepSign the magnitude is mapped and the sign of speed reapplied, so an input of 0
      // yields 0 because Math.Sign(0) is 0.
      if (keepSign)
        result *= Math.Sign(speed);
      return result;
    }


    /// <summary>
    /// Note the argument order: rangeEnd comes before rangeStart here, but SetRange receives them
    /// as start then end.
    /// </summary>
    protected int ScaleSpeed(int speed, int rangeEnd, int rangeStart, bool keepSign = false)
    {
      _speedMapper.SetRange(rangeStart, rangeEnd);

      // Always maps the absolute value, so without keepSign a speed of -50 returns the same
      // positive result as 50; with keepSign that result is negated.
      var result = (int)Math.Round(_speedMapper.ToTarget(Math.Abs(speed)));

      if (keepSign)
        result *= Math.Sign(speed);

      return result;
    }

        

    /// <summary>
    /// Names are one-based decimal strings, so count 3 gives "1", "2", "3", and the invariant
    /// culture keeps the digits locale-independent; count 0 gives an empty array and a negative
    /// count makes the array creation throw.
    /// </summary>
    protected void InitPresetNames(int count = 20)
    {
      PresetNames = new string[count];
      for (int i = 0; i < count; i++)
        PresetNames[i] = (i + 1).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Seconds the device takes to reach its home position (PtzController4 gives 20).
    /// </summary>
    protected int SecondsPerPlaceHome { get; private set; }

    /// <summary>
    /// This setter and the ones below only store a value for subclasses; the base class itself
    /// reads none of them except the connection timeout through GetConnectionTimeoutMs.
    /// </summary>
    protected void SetSecondsPerPlaceHome(int seconds)
    {
      SecondsPerPlaceHome = seconds;
    }

    /// <summary>
    /// Fewest milliseconds between two commands to the device (Epn3600PtzController gives 20).
    /// </summary>
    protected int MinCommandInterval { get; private set; }

    protected void SetMinCommandInterval(int milliseconds)
    {
      MinCommandInterval = milliseconds;
    }

    /// <summary>
    /// Speed the device moves at when a command names none (PsiaSerialPtzController gives 20).
    /// </summary>
    protected int MoveSpeed { get; private set; }

    protected void SetMoveSpeed(int speed)
    {
      MoveSpeed = speed;
    }

    /// <summary>
    /// Slowest continuous speed the device takes (GoformPtzDevice gives 20); what the driver's base did with a slower
    /// request can't be told from its callers, so nothing reads it yet.
    /// </summary>
    protected int MinimumContiniousSpeed { get; private set; }

    protected void SetMinimumContiniousSpeed(int speed)
    {
      MinimumContiniousSpeed = speed;
    }

    /// <summary>
    /// Coefficient of the device's zoom speed formula (TruenCameraPtzControl of 006 Truen.cs gives 20); the formula itself
    /// can't be told from its callers, so nothing reads it yet.
    /// </summary>
    protected int ZoomSpeedFormulaCoef { get; private set; }

    protected void SetZoomSpeedFormulaCoef(int coef)
    {
      ZoomSpeedFormulaCoef = coef;
    }

    /// <summary>
    /// Smallest zoom increment the device takes (PtzController8 of 006 gives 10); what the driver's base did with it
    /// can't be told from its callers, so nothing reads it yet.
    /// </summary>
    protected int ZoomStep { get; private set; }

    protected void SetZoomStep(int step)
    {
      ZoomStep = step;
    }

    /// <summary>
    /// Timeout of the connection a driver opens itself (PtzCameraController of 006 gives 20 s, its socket's send and
    /// receive timeout); until one is set, the socket factory's default of 15 s.
    /// </summary>
    private int connectionTimeoutMs = 15000;

    /// <summary>
    /// Takes seconds and stores milliseconds, so 20 becomes 20000; there is no range check, and a
    /// value above 2147483 seconds wraps in the default unchecked context.
    /// </summary>
    protected void SetConnectionTimeout(int seconds)
    {
      connectionTimeoutMs = seconds * 1000;
    }

    /// <summary>
    /// Returns 15000 until SetConnectionTimeout is called.
    /// </summary>
    protected int GetConnectionTimeoutMs()
    {
      return connectionTimeoutMs;
    }

    /// <summary>
    /// Checks a speed against the device's range before it is sent (HttpPtzController2 gives 0..4 and false). Out of the
    /// range it throws when throwIfOutOfRange is set; otherwise it is logged as a warning and the speed goes as given.
    /// </summary>
    protected void CheckDivecePTZSpeedVariable(int speed, int minValue, int maxValue, bool throwIfOutOfRange)
    {
      // Both bounds are inclusive: with a range of 1..100, 1 and 100 pass silently, while 101 or 0
      // is reported.
      if (speed >= minValue && speed <= maxValue)
        return;

      string message = string.Format("PTZ speed {0} is outside the device's range {1}..{2}", speed, minValue, maxValue);
      // When not throwing, the method returns normally after the warning, leaving the caller to
      // send the speed unchanged.
      if (throwIfOutOfRange)
        throw new ArgumentOutOfRangeException("speed", speed, message);

      ErrorLogger.Warning(message);
    }

    #endregion Вспомогательные методы.

    #region Вспомогательные методы для выполнения непрерывного управления PTZ-оборудованием

    private void StopPanTilt()
    {
      // Calls ResetPanTilt only when a continuous pan-tilt is marked active and the capabilities
      // list at least one continuous direction.
      if (!_isPanTiltMoving || Capabilities.SupportedContiniousMoveDirections == SupportedMoveDirections.None)
              return;

      ResetPanTilt();
      // Cleared after the hook returns, so a throwing ResetPanTilt leaves the flag raised and a
      // later stop tries again.
      _isPanTiltMoving = false;
    }

    private void StopZoom()
    {
      // Requires both an active zoom and advertised continuous zoom support; otherwise nothing is
      // sent and the flag is kept.
      if (!_isZoomMoving || !Capabilities.ContiniousZoomSupports)
        return;

      ResetZoom();
      _isZoomMoving = false;
    }

    private void StopFocus()
    {
      if (!_isFocusMoving || !Capabilities.ContiniousFocusSupports)
        return;

      // Cleared only after ResetFocus returns, as with pan-tilt and zoom.
      ResetFocus();
      _isFocusMoving = false;
    }

    /// <summary>
    /// Each concrete driver supplies the list; InitPresetNames can build a numbered one to return.
    /// </summary>
    public abstract string[] GetPresetsNames();

    #endregion Вспомогательные методы для выполнения непрерывного управления PTZ-оборудованием
}
