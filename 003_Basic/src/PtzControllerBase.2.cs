/*
 * Holds the connection settings and continuous-motion state shared by PTZ controllers, while
 * subclasses set Capabilities and implement the start and stop hooks. The constructors all go
 * through Ctor, which stores the credentials and works out the channel and the HTTP port from the
 * address string. The public continuous move, zoom and focus methods treat a speed of zero as a
 * stop request; otherwise they call a start hook and then set a volatile flag. Stop and the
 * zero-speed path call a stop hook only when its flag is set and Capabilities reports the feature,
 * and they clear the flag afterwards.
 */
using System;

using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

using Basic.Utils.Network;

public abstract partial class PtzControllerBase : IPtzController
{
    /// <summary>
    /// Название пресетов
    /// </summary>
    protected string[] PresetNames;

    /// <summary>
    /// Only the ConnectionParameters constructor sets this, so it stays null after the obsolete
    /// constructors.
    /// </summary>
    protected ConnectionParameters ConParams;

    #region Состояния

    /// <summary>
    /// Находится в состоянии непрерывного движения
    /// </summary>
    private volatile Boolean _isContiniousMove = false;

    /// <summary>
    /// Находится в состоянии непрерывного зума
    /// </summary>
    private volatile Boolean _isContiniousZoom = false;

    /// <summary>
    /// Находится в состоянии непрерывного шага
    /// </summary>
    private volatile Boolean _isContiniousFocus = false;

    #endregion

    #region Параметры соединения

    private Guid m_Uid;
    public Guid DeviceId
    {
        get
        {
            return this.m_Uid;
        }
        set
        {
            this.m_Uid = value;
        }
    }

    /// <summary>
    /// Receives the IP part that AddressParser extracts, while Host keeps the address string
    /// exactly as it was passed.
    /// </summary>
    private string _address;
    public string Address
    {
        get
        {
            return this._address;
        }
        set
        {
            this._address = value;
        }
    }

    private int _servPort;
    public int ServPort
    {
        get { return _servPort; }
        set { _servPort = value; }
    }

    /// <summary>
    /// Only assigned when a channel is supplied, so it stays 0 for single-channel devices.
    /// </summary>
    private int _channel = 0;
    public int ChannelNumber
    {
        get { return _channel; }
        set { _channel = value; }
    }

    private System.Net.NetworkCredential _credensial;
    public System.Net.NetworkCredential Credentials
    {
        get
        {
            return this._credensial;
        }
        set
        {
            this._credensial = value;
        }
    }

    private Boolean _isVideoServer = false;
    /// <summary>
    /// Является ли сервером видеоаналитики
    /// </summary>
    public Boolean IsVideoServer
    {
        get { return _isVideoServer; }
        set { _isVideoServer = value; }
    }

    private Boolean _isNarrow = false;
    /// <summary>
    /// Сужать поток
    /// </summary>
    public Boolean IsNarrow
    {
        get { return _isNarrow; }
        set { _isNarrow = value; }
    }

    private Boolean _isIpv6Enabled = false;
    /// <summary>
    /// Поддержка ipv6
    /// </summary>
    public Boolean IsIpv6Enabled
    {
        get { return _isIpv6Enabled; }
        set { _isIpv6Enabled = value; }
    }

    /// <summary>
    /// Holds the full address string from the connection settings, which may include a port.
    /// </summary>
    private string _host;
    /// <summary>
    /// Адрес устройства из строки подключения.
    /// </summary>
    protected string Host
    {
        get { return _host; }
        private set { _host = value; }
    }

    /// <summary>
    /// Базовый адрес для запросов. Например http://10.10.0.1:80/
    /// </summary>
    protected string Url
    {
        get
        {
            return String.Format("http://{0}/", Host);
        }
    }

    #endregion

    #region Статусы

    protected Boolean IsPanTiltMoving
    {
        get
        {
            return this._isContiniousMove;
        }
    }

    protected Boolean IsZooming
    {
        get
        {
            return this._isContiniousZoom;
        }
    }

    protected Boolean IsFocusing
    {
        get
        {
            return this._isContiniousFocus;
        }
    }

    #endregion

    /// <returns>Названия пресетов, например {"1", "2"}</returns>
    public abstract String[] GetPresetsNames();

    protected readonly MoveThrottle _ptzEnum = new MoveThrottle(false);

    /// <summary>
    /// GetCamSpeed resets this scale's range before each interpolation, so the values given here
    /// are replaced on first use.
    /// </summary>
    private readonly LinearScale _speedScale = new LinearScale(100d, 0d);

    /// <summary>
    /// The stop helpers read this, and a stop hook is skipped while the matching capability is
    /// unset.
    /// </summary>
    protected PtzCapabilities Capabilities = new PtzCapabilities();

    [Obsolete("Используй конструктор с ConnectionParameters")]
    protected PtzControllerBase()
    {
    }

    /// <summary>
    /// A channel is passed only for multi-channel servers, which makes IsVideoServer true only in
    /// that case. No default or HTTP port is given, so the port comes from the address or falls
    /// back to 80.
    /// </summary>
    protected PtzControllerBase(ConnectionParameters conParams)
    {
        ConParams = conParams;

        int? channel = null;
        if (conParams.IsMultiChannelServer)
        {
            channel = conParams.ChannelNum;
        }

        Ctor(conParams.Id, conParams.Address, conParams.Login, conParams.Password, channel, null, null, conParams.IsNarrow, conParams.IsIpv6Enabled);
    }

    [Obsolete("Устарело от 09.12.2013. Используй конструктор с ConnectionParameters", false)]
    protected PtzControllerBase(string sAddress, string login, string password)
    {
        // Guid.Empty is used as the device id because this overload takes none.
        this.Ctor(Guid.Empty, sAddress, login, password, null, null, null, false, false);
    }

    /// <param name="channel">null если сервер не видеоаналитики</param>
    /// <param name="defaultServPort">Если не удается опередить в строке подключения</param>
    /// <param name="servPortHttp">null если сервер видеоанлитики или ответственно за nvr</param>
    [Obsolete("Устарело от 09.12.2013. Используй конструктор с ConnectionParameters", false)]
    protected PtzControllerBase(string sAddress, string login, string password, Guid cameraUid, int? channel = null,
        int? defaultServPort = null, int? servPortHttp = null)
    {
        this.Ctor(cameraUid, sAddress, login, password, channel, defaultServPort, servPortHttp, false, false);
    }

    /// <param name="channel">null если сервер не видеоанлитики или nvr</param>
    /// <param name="defaultServPort">Если не удается опередить в строке подключения</param>
    /// <param name="servPortHttp">null если сервер видеоанлитики или nvr</param>
    private void Ctor(Guid cameraUid, string sAddress, string login, string password,
        int? channel, int? defaultServPort, int? servPortHttp,
        bool isNarrow, bool isIpv6Enabled)
    {
        m_Uid = cameraUid;
        Host = sAddress;
        _credensial = new System.Net.NetworkCredential(login, password);

        _address = AddressParser.GetAddressPart(sAddress, AddressPart.IpAddress, sAddress);
        IsNarrow = isNarrow;
        IsIpv6Enabled = isIpv6Enabled;

        // IsVideoServer is true only when a channel was supplied.
        this.IsVideoServer = channel != null;
        if (channel != null)
            ChannelNumber = channel.Value;

        // Zero is treated like null, and the early return skips parsing the address.
        if  (servPortHttp != null && servPortHttp != 0)
        {
            ServPort = servPortHttp.Value;
            return;
        }

        var portStr = AddressParser.GetAddressPart(sAddress, AddressPart.Port, null);
        int port;
        if (String.IsNullOrEmpty(portStr))
        {
            port = defaultServPort ?? 80;
        }
        else if (!Int32.TryParse(portStr, out port))
        {
            port = defaultServPort ?? 80;
            // Only a port that is present but not numeric is logged; a missing port falls back
            // without logging.
            Logger.Log(String.Format("Can't parse HTTP port for PTZ from - {0}. Using default HTTP port", sAddress), "{9DF355F4-3E30-4CF9-B7E8-EE9996E35AA0}");
        }
        ServPort = port;
    }

    public PtzCapabilities GetCapabilities()
    {
        return Capabilities;
    }

    public virtual void Reinitialization()
    {
    }

    public virtual void CleanUp()
    {
    }

    #region Работа с перемещением

    /// <summary>
    /// Остановка движения
    /// </summary>
    public virtual void Stop()
    {
        // Each helper acts only when its own flag is set, so calling Stop while idle calls no
        // hooks.
        TryStopContiniousMove();
        TryStopContinuosZoom();
        TryStopContinuosFocus();
    }

    /// <summary>
    /// Both speeds zero means stop. The flag is set only after the start hook returns, so an
    /// exception from the hook leaves the flag unchanged.
    /// </summary>
    public void ContiniousMove(int panSpeed, int tiltSpeed)
    {
        if (panSpeed == 0 && tiltSpeed == 0)
        {
            TryStopContiniousMove();
            return;
        }

        _StartContiniousPtz(panSpeed, tiltSpeed);

        this._isContiniousMove = true;
    }

    #endregion

    #region Работа с зумом

    /// <summary>
    /// Приблизить
    /// </summary>
    /// <param name="speed">Скорость 0 - 100, 0 - остановка приближения</param>
    public void ContiniousZoomIn(int speed)
    {
        if (speed == 0)
        {
            TryStopContinuosZoom();
            return;
        }

        // Zoom in and zoom out share one flag, so a zero speed passed to either method stops a
        // zoom in either direction.
        _StartContinuosZoomIn(speed);
        this._isContiniousZoom = true;
    }

    /// <summary>
    /// Отдалить
    /// </summary>
    /// <param name="speed">Скорость 0 - 100, 0 - остановка приближения</param>
    public void ContiniousZoomOut(int speed)
    {
        if (speed == 0)
        {
            TryStopContinuosZoom();
            return;
        }

        _StartContinuosZoomOut(speed);
        this._isContiniousZoom = true;
    }

    #endregion

    #region Работа с фокусом

    /// <param name="speed">Скорость 0 - 100</param>
    public void ContiniousFocusNear(int speed)
    {
        if (speed == 0)
        {
            TryStopContinuosFocus();
            return;
        }

        // Near and far focus share one flag, the same way zoom in and zoom out do.
        _StartContiniousFocusNear(speed);

        this._isContiniousFocus = true;
    }

    /// <param name="speed">Скорость 0 - 100</param>
    public void ContiniousFocusFar(int speed)
    {
        if (speed == 0)
        {
            TryStopContinuosFocus();
            return;
        }

        _StartContiniousFocusFar(speed);

        this._isContiniousFocus = true;
    }

    #endregion

    #region Абстрактные методы для потомков

    /// <summary>
    /// These stop hooks do nothing by default, and subclasses override them to send the device
    /// command.
    /// </summary>
    protected virtual void _StopContiniousPtz()
    {
    }

    protected virtual void _StopContiniousZoom()
    {
    }

    protected virtual void _StopContiniousFocus()
    {
    }

    #endregion

    #region Прочее

    [Obsolete("Устарело от 25.03.2015. Используй GetCamSpeed", false)]
    protected int GetCamSpeed(int valueToNormalize, int min, int max, int denominator = 100, int medium = 1, bool isSigned = false)
    {
        // Forwards the arguments to PtzSpeedNormalizer in the order value, medium, denominator,
        // max, min.
        return PtzSpeedNormalizer.GetCamSpeed(valueToNormalize, medium, denominator, max, min, isSigned);
    }

    protected int GetCamSpeed(int rawSpeed, int minSpeed, int maxSpeedToNormalize, bool isSigned = false)
    {
        // The range is written into the shared scale on every call, so the previous range never
        // carries over.
        _speedScale.SetRange(maxSpeedToNormalize, minSpeed);

        // Interpolation uses the absolute speed, and Math.Round uses its default midpoint-to-even
        // rule, so 2.5 becomes 2 and 3.5 becomes 4.
        int sCamSpeed = (int)Math.Round
        (
            _speedScale.Interpolate(Math.Abs(rawSpeed))
        );

        if (isSigned)
        {
            // The sign of rawSpeed is put back only when isSigned is true; otherwise it is
            // dropped, so -40 and 40 give the same result.
            sCamSpeed *= Math.Sign(rawSpeed);
        }

        return sCamSpeed;
    }

    protected void SetPresetNamesTo(int defaultCount = 20)
    {
        // A count of 0 gives an empty array and a negative count throws an OverflowException when
        // the array is created.
        PresetNames = new string[defaultCount];
        for (int i = 0; i < defaultCount; i++)
        {
            // The names are 1-based: a count of 3 gives {"1", "2", "3"}. InvariantCulture keeps
            // the digits independent of the current culture.
            PresetNames[i] = (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    #endregion

    #region Вспомогательные методы

    private void TryStopContiniousMove()
    {
        // If no move directions are reported, the hook is skipped and the flag stays true.
        if (this._isContiniousMove && Capabilities.SupportedContiniousMoveDirections != 0)
        {
            this._StopContiniousPtz();
            // The flag is cleared only after the hook returns, so an exception from the hook
            // leaves it set.
            this._isContiniousMove = false;
        }
    }

    private void TryStopContinuosZoom()
    {
        if (this._isContiniousZoom && Capabilities.ContiniousZoomSupports)
        {
            this._StopContiniousZoom();
            this._isContiniousZoom = false;
        }
    }

    private void TryStopContinuosFocus()
    {
        if (this._isContiniousFocus && Capabilities.ContiniousFocusSupports)
        {
            this._StopContiniousFocus();
            this._isContiniousFocus = false;
        }
    }

    #endregion
}
