using System.Globalization;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// Данные активатора звонка
/// </summary>
internal class CallerInfo
{
    #region ======== Constants ================================================
    /// <summary>
    /// Начальный номер последовательности
    /// </summary>
    public const uint InitialSequence = 0x0;

    /// <summary>
    /// Код устройства
    /// </summary>
    public const string DeviceCode = "10116901";
    #endregion

    #region ======== Fields ==================================================
    /// <summary>
    /// Ip-адрес клиента
    /// </summary>
    private IPAddress _address;

    /// <summary>
    /// Tcp-порт клиента
    /// </summary>
    private int _port;

    /// <summary>
    /// MAC-адрес камеры
    /// </summary>
    private string _userName;

    /// <summary>
    /// Версия протокола
    /// </summary>
    private string _channel;

    /// <summary>
    /// Серийный номер камеры
    /// </summary>
    private string _password;

    /// <summary>
    /// Штамп для указания времени камеры
    /// </summary>
    private string _sessionId;

    /// <summary>
    /// Номер аппартаментов
    /// </summary>
    private uint _sequence;
    #endregion

    #region ======== Properties ==============================================
    /// <summary>
    /// Ip-адрес клиента
    /// </summary>
    public IPAddress Address
    {
        get { return _address; }
        private set { _address = value; }
    }

    /// <summary>
    /// Tcp-порт клиента
    /// </summary>
    public int Port
    {
        get { return _port; }
        private set { _port = value; }
    }

    /// <summary>
    /// MAC-адрес камеры
    /// </summary>
    public string UserName
    {
        get { return _userName; }
        private set { _userName = value; }
    }

    /// <summary>
    /// Версия протокола
    /// </summary>
    public string Channel
    {
        get { return _channel; }
        private set { _channel = value; }
    }

    /// <summary>
    /// Серийный номер камеры
    /// </summary>
    public string Password
    {
        get { return _password; }
        private set { _password = value; }
    }

    /// <summary>
    /// Штамп для указания времени камеры
    /// </summary>
    public string SessionId
    {
        get { return _sessionId; }
        set { _sessionId = value; }
    }

    /// <summary>
    /// Номер аппартаментов
    /// </summary>
    public uint Sequence
    {
        get { return _sequence; }
        set { _sequence = value; }
    }
    #endregion

    #region  ======== .ctor ==================================================
    /// <summary>
    /// Конструктор
    /// </summary>
    public CallerInfo(
        IPAddress ipAddress,
        int tcpPort,
        string macAddress,
        string serialNumber,
        byte protocolVersion)
    {
        Address = ipAddress;
        Port = tcpPort;
        UserName = macAddress;
        Password = serialNumber;
        // Invariant culture keeps the protocol byte as plain ASCII digits, for example 3 becomes
        // "3", whatever the server locale is.
        Channel =
            protocolVersion.ToString(CultureInfo.InvariantCulture);
    }
    #endregion
}
