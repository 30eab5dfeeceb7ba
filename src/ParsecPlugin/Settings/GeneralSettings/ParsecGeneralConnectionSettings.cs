using System;
using System.Linq;
using System.Runtime.Serialization;

namespace ParsecPlugin.Settings.GeneralSettings
{
  /// <summary>
  ///   Настройки соединения с сервером ParsecGeneral.
  /// </summary>
  [Serializable]
  [GardalorSerializable]
  internal class ParsecGeneralConnectionSettings : IEquatable<ParsecGeneralConnectionSettings>
  {
    #region Fields

    /// <summary>
    ///   Отдефолтное имя пользователя ONVIF сервера ParsecGeneral.
    /// </summary>
    private const string DefaultOnvifUserName = "parsec";

    /// <summary>
    ///   Отдефолтный порт ONVIF сервера ParsecGeneral.
    /// </summary>
    private const int DefaultOnvifPort = 10106;

    private DomainConnectionSettings[] _connectionSettingsToDomains;

    #endregion

    #region Properties

    /// <summary>
    ///   Адрес сервера ParsecGeneral.
    /// </summary>
    public string Address
    {
      get { return _address; }
      set { _address = value; }
    }

    /// <summary>
    ///   Порт сервера ParsecGeneral.
    /// </summary>
    public ushort Port
    {
      get { return _port; }
      set { _port = value; }
    }

    /// <summary>
    ///   Порт ONVIF сервера ParsecGeneral.
    /// </summary>
    public int OnvifPort
    {
      // Falls back to the default port when the field is null, so callers never see a missing
      // value.
      get { return _onvifPort ?? DefaultOnvifPort; }
      set { _onvifPort = value; }
    }

    /// <summary>
    ///   Имя пользователя ONVIF сервера ParsecGeneral.
    /// </summary>
    public string OnvifUserName
    {
      get { return _onvifUserName; }
      set { _onvifUserName = value; }
    }

    /// <summary>
    ///   Пароль пользователя ONVIF сервера ParsecGeneral.
    /// </summary>
    public string OnvifPassword
    {
      get { return _onvifPassword; }
      set { _onvifPassword = value; }
    }

    public DomainConnectionSettings[] ConnectionSettingsToDomains
    {
      // Never returns null, because a missing array reads as an empty one. The setter still stores
      // null as given.
      get { return _connectionSettingsToDomains ?? new DomainConnectionSettings[0]; }
      set { _connectionSettingsToDomains = value; }
    }

    #endregion

    #region Methods

    /// <summary>
    ///   Показывает, равен ли текущий объект другому объекту того же типа.
    /// </summary>
    /// <returns>
    ///   Значение true, если текущий объект равен параметру <paramref name="other" />.В противном случае — значение false.
    /// </returns>
    /// <param name="other">Объект, который требуется сравнить с данным объектом.</param>
    public bool Equals(ParsecGeneralConnectionSettings other)
    {
      if (other == null)
        return false;

      return Address == other.Address && Port == other.Port &&
             ConnectionSettingsToDomains.SequenceEqual(other.ConnectionSettingsToDomains);
    }

    /// <summary>
    /// Field initializers do not run when the formatter rebuilds an object. So OptionalField values
    /// missing from older settings files arrive as null, and this hook restores the same defaults
    /// the initializers give.
    /// </summary>
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
      //Если файл с настройками GeneralSettings не имеет информацию о порте и данных пользователя, которые появились в новой версии плагина

      if (!_onvifPort.HasValue)
        _onvifPort = DefaultOnvifPort;

      // An empty user name is also replaced with the default. The password is handled differently:
      // only a null password becomes empty, and an empty one is kept.
      if (string.IsNullOrEmpty(_onvifUserName))
        _onvifUserName = DefaultOnvifUserName;

      if (_onvifPassword == null)
        _onvifPassword = string.Empty;
    }

    #endregion

    #region Fields

    /// <summary>
    /// Defaults for newly created settings, which expect the server on the local machine.
    /// </summary>
    private string _address = "127.0.0.1";
    private ushort _port = 10101;

    //Добавлены данные пользователя ONVIF, так как в ONVIFAgent добавлена авторизация пользователей
    [OptionalField] private int? _onvifPort = DefaultOnvifPort;
    [OptionalField] private string _onvifUserName = DefaultOnvifUserName;
    [OptionalField] private string _onvifPassword = string.Empty;

    #endregion
  }
}
