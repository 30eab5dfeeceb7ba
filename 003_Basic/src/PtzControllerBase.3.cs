/*
 * Base class for PTZ camera controllers: every constructor except the parameterless one reduces
 * its inputs through the private Initialize routine into address, credentials, IP, channel and
 * service-port state, which subclasses read through BaseUrl, Host and the public properties. Each
 * pan, tilt, zoom, focus, iris, light, wiper and washer operation is a virtual method that throws
 * NotSupportedException unless a subclass overrides it. Stop, Reinitialization and CleanUp instead
 * do nothing by default. Subclasses convert requested speeds to device speeds with ScaleSpeed, can
 * seed default preset names with InitPresetNames, and fill the capabilities object that
 * GetCapabilities hands out.
 */
using System;
using System.Globalization;
using System.Net;

public abstract class PtzControllerBase : Gardalor.IpDevices.PTZ.IPtzController
{
    /// <summary>
    /// Subclasses must supply the preset list; they may build it on the PresetNames field that
    /// InitPresetNames fills.
    /// </summary>
    public abstract string[] GetPresetsNames();

    private string _address;
    /// <summary>
    /// Built from the raw address string, so any port written in that address stays in the URL; the
    /// scheme is always plain http.
    /// </summary>
    protected string BaseUrl { get { return string.Format("http://{0}/", _address); } }
    protected string Host { get { return _address; } }

    private Guid _channelId;
    public Guid ChannelId
    {
        get { return _channelId; }
        set { _channelId = value; }
    }

    private String _ipAddress;
    public String IpAddress
    {
        get { return _ipAddress; }
        set { _ipAddress = value; }
    }

    /// <summary>
    /// Assigned only by the ConnectionParameters constructor, so it stays null when one of the
    /// obsolete constructors was used.
    /// </summary>
    protected Gardalor.RealTimeFrameProviding.ConnectionParameters ConParams;

    private int _servPort;
    public int ServPort
    {
        get { return _servPort; }
        set { _servPort = value; }
    }
    private int _channelNumber;
    public int ChannelNumber
    {
        get { return _channelNumber; }
        set { _channelNumber = value; }
    }
    private NetworkCredential _credentials;
    public NetworkCredential Credentials
    {
        get { return _credentials; }
        set { _credentials = value; }
    }


    private bool _isVideoServer;
    public bool IsVideoServer
    {
        get { return _isVideoServer; }
        set { _isVideoServer = value; }
    }

    private bool _isNarrow;
    public bool IsNarrow
    {
        get { return _isNarrow; }
        set { _isNarrow = value; }
    }

    private bool _isIpv6Enabled;
    public bool IsIpv6Enabled
    {
        get { return _isIpv6Enabled; }
        set { _isIpv6Enabled = value; }
    }

    protected readonly StateFlag Flag = new StateFlag(false);

    /// <summary>
    /// Stays null until a subclass calls InitPresetNames or assigns it directly.
    /// </summary>
    protected string[] PresetNames;
    protected Gardalor.IpDevices.PTZ.PtzCapabilities _capabilities = new Gardalor.IpDevices.PTZ.PtzCapabilities();

    /// <summary>
    /// One scaler instance is reconfigured by every ScaleSpeed call before it scales, so its range
    /// always reflects the most recent call.
    /// </summary>
    private readonly SpeedScaler _speedScaler = new SpeedScaler(100, 1);



    [Obsolete("Используй конструктор с ConnectionParameters")]
    protected PtzControllerBase()
    {
    }

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="conParams">Параметры подключения</param>
    protected PtzControllerBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
    {
        ConParams = conParams;
        // A channel number is passed on only for multi-channel servers; because Initialize treats
        // any channel number as marking a video server, ordinary cameras end up with IsVideoServer
        // false.
        int? multiChannelIndex = null;
        if (conParams.IsMultiChannelServer)
        {
            multiChannelIndex = conParams.ChannelNum;
        }
        // A null conParams fails here with NullReferenceException. Because no HTTP or internal
        // port is passed, the service port comes from the address or falls back to 80.
        Initialize(conParams.Id, conParams.Address, conParams.Login, conParams.Password, multiChannelIndex, null, null, conParams.IsNarrow, conParams.IsIpv6Enabled);
    }


    [Obsolete("Устарело от 09.12.2013. Используй конструктор с ConnectionParameters", false)]
    protected PtzControllerBase(String address, String login, String password)
    {
        Initialize(Guid.Empty, address, login, password, null, null, null, false, false);
    }

    [Obsolete("Устарело от 09.12.2013. Используй конструктор с ConnectionParameters", false)]
    protected PtzControllerBase(String address, String login, String password, Guid guid, int? channelNum = null, int? httpPort = null, int? internalPort = null)
    {
        Initialize(guid, address, login, password, channelNum, httpPort, internalPort, false, false);
    }

    /// <summary>
    /// Produces one-based names, for example count 3 gives "1", "2", "3"; a count of 0 yields an
    /// empty array, and a negative count throws when the array is created.
    /// </summary>
    protected void InitPresetNames(int count = 20)
    {
        PresetNames = new string[count];
        for (int i = 0; i < count; i++)
        {
            // Invariant culture keeps the digits identical whatever the thread's regional settings
            // are.
            PresetNames[i] = (i + 1).ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Переинициализирует PTZ
    /// </summary>
    public virtual void Reinitialization()
    { }

    public virtual void CleanUp()
    { }


    /// <summary>
    /// Port precedence in this method is: a non-zero internalPort, then a port that parses from the
    /// address, then httpPort, then 80.
    /// </summary>
    private void Initialize(Guid channelId, String address, String login, String password, Int32? channelNum, Int32? httpPort, Int32? internalPort, Boolean isNarrow, Boolean isIpv6Enabled)
    {
        // Гуида может не быть, когда gsoap драйвер используется 
        // для внешнего сервера(нужен только IP)
        _channelId = channelId;
        _address = address;

        // Credentials are created even when login or password is null, so Credentials is never
        // null after initialization.
        _credentials = new NetworkCredential(login, password);

        // The whole address is passed as the last argument here, whereas the port lookup below
        // passes null.
        _ipAddress = NetworkAddressParser.GetAddressPart(address, Basic.Utils.Network.AddressPart.IpAddress, address);
        IsNarrow = isNarrow;
        IsIpv6Enabled = isIpv6Enabled;
        // A video server is assumed exactly when a channel number was supplied; ChannelNumber
        // keeps its default 0 otherwise.
        IsVideoServer = channelNum.HasValue;

        if (channelNum.HasValue)
        {
            _channelNumber = channelNum.Value;
        }

        // An internal port of 0 is treated the same as no internal port, and any non-zero value
        // skips address parsing entirely.
        if (internalPort != null && internalPort != 0)
        {
            _servPort = internalPort.Value;
            return;
        }
        String strPort = NetworkAddressParser.GetAddressPart(address, Basic.Utils.Network.AddressPart.Port, null);
        if (String.IsNullOrEmpty(strPort))
        {
            _servPort = httpPort ?? 80;   // Если порт не указан, поумолчанию равен 80
            return;
        }
        // TryParse writes 0 into _servPort on failure, so the fallback below must overwrite it.
        if (!int.TryParse(strPort, out _servPort))
        {
            _servPort = httpPort ?? 80;   // Если порт не указан, поумолчанию равен 80
            // A non-numeric port is not fatal: the fallback port is kept and only an error entry
            // is logged.
            ErrorLogger.LogError(string.Format("Ошибка парсинга порта из строки {0}", address), "{9DF355F4-3E30-4CF9-B7E8-EE9996E35AA0}");
        }
    }

    /// <summary>
    /// Получить возможности PTZ устройства
    /// </summary>
    public Gardalor.IpDevices.PTZ.PtzCapabilities GetCapabilities()
    {
        // Returns the same instance created at field initialization, so whatever a subclass
        // changes in it is visible to every caller.
        return _capabilities;
    }


    /// <summary>
    /// Заезжает в заранее определенное положение
    /// </summary>
    public virtual void SetPresetPosition(int presetIndex)
    {
        // The throwing default lets callers find out that a device lacks a feature simply by
        // calling it; subclasses override only what the device supports.
        throw new NotSupportedException();
    }


    /// <summary>
    /// Переход в начальное положение
    /// </summary>
    public virtual void MoveToHome()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Остановка движения
    /// </summary>
    public virtual void Stop()
    {
    }

    /// <summary>
    /// Слегка поворачивает камеру влево/вправо и вверх/вниз
    /// </summary>
    public virtual void StepMove(int panSpeed, int tiltSpeed)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Непрерывно движет камеру
    /// </summary>
    public virtual void ContiniousMove(int panSpeed, int tiltSpeed)
    {
        throw new NotSupportedException();
    }


    /// <summary>
    /// Делает ступенчатое увеличение (цифровое)
    /// </summary>
    /// <param name="step">На сколько увеличить</param>
    public virtual void StepZoomIn(int step)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Делает ступенчатое уменьшение
    /// </summary>        
    public virtual void StepZoomOut(int step)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Поехать зумом
    /// </summary>
    public virtual void ContiniousZoomIn(int speed)
    {
        throw new NotSupportedException();

    }

    /// <summary>
    /// Поехать зумом
    /// </summary>
    public virtual void ContiniousZoomOut(int speed)
    {
        throw new NotSupportedException();
    }

    public virtual double GetMaxZoomFactor()
    {
        throw new NotSupportedException();
    }


    /// <summary>
    /// На сколько камера увеличена относительно начального значения
    /// </summary>
    public virtual double GetCurrentZoomFactor()
    {
        throw new NotSupportedException();
    }

    public virtual void SetZoomFactor(double factor)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Телевик
    /// </summary>
    public virtual void ZoomTele()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Широкий
    /// </summary>
    public virtual void ZoomWide()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Поворачивает камеру в заданную точку, определенную на плоскости камеры в логических координатах
    /// </summary>
    /// <param name="point">Точка</param>
    /// <param name="frameSize">Максмальный размер по x и y</param>
    public virtual void MoveTo(System.Drawing.Point point, System.Drawing.Size frameSize)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Показывает прямоугольник на экране
    /// </summary>
    /// <param name="rect">Прямоугольник в логических координатах</param>
    public virtual void ShowRect(System.Drawing.Rectangle rect, System.Drawing.Size frameSize)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Поставить на автофокус
    /// </summary>
    public virtual void SetAutoFocus()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Фокусировка достолека
    /// </summary>
    public virtual void FocusFar(int step)
    {
        throw new NotSupportedException();
    }


    /// <summary>
    /// Фокусировка на ближнее
    /// </summary>
    public virtual void FocusNear(int step)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Непрерывная фокусировка. Чем больше значение, тем с большей скоростью будет фокусироваться
    /// </summary>
    public virtual void ContiniousFocusFar(int speed)
    {
        throw new NotSupportedException();
    }

    public virtual void ContiniousFocusNear(int speed)
    {
        throw new NotSupportedException();
    }

    public virtual void SetAutoIris()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Диафрагма
    /// </summary>
    public virtual void IrisOpen(int step)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Диафрагма
    /// </summary>
    public virtual void IrisClose(int step)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Диафрагма. Максимально возможное значение 100
    /// </summary>        
    public virtual void ContiniousIrisOpen(int speed)
    {
        throw new NotSupportedException();
    }
    
    /// <summary>
    /// Диафрагма. Максимально возможное значение 100
    /// </summary>
    public virtual void ContiniousIrisClose(int speed)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Включить подсветку
    /// </summary>
    public virtual void TurnOnInfraredLight()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Выключить подсветку
    /// </summary>
    public virtual void TurnOffInfraredLight()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Включение дворников
    /// </summary>
    public virtual void TurnOnWiper()
    {
        throw new NotSupportedException();
    }


    /// <summary>
    /// Выключение дворников
    /// </summary>
    public virtual void TurnOffWiper()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Запустить омыватель
    /// </summary>
    public virtual void RunWasher()
    {
        throw new NotSupportedException();
    }

    [Obsolete("Устарело от 25.03.2015. Используй GetCamSpeed", false)]
    protected int ComputeSpeed(int value, int speedPercentage, int internalMaxSpeed, int max = 100, int min = 1, bool noSign = false)
    {
        // The arguments are reordered for SpeedConverter: value, min, max, device maximum,
        // percentage, then the sign flag, with the input range defaulting to 1..100.
        return SpeedConverter.ConvertSpeed(value, min, max, internalMaxSpeed, speedPercentage, noSign);
    }

    /// <summary>
    /// Scales the magnitude of the requested value into the range set by the percentage and the
    /// device maximum, then rounds it to the nearest integer.
    /// </summary>
    protected int  ScaleSpeed(int value, int internalMaxSpeed, int speedPercentage, bool noSign = false)
    {
        _speedScaler.SetRange(speedPercentage, internalMaxSpeed);

        // Math.Abs means the scaler only ever sees non-negative input, whatever the direction of
        // the requested value.
        int camSpeed = (int)Math.Round(_speedScaler.Scale(Math.Abs(value)));
        if (noSign)
        {
            camSpeed *= Math.Sign(value);
        }
        return camSpeed;
    }
}
