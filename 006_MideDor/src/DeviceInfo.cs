  /// <summary>
  /// Immutable record of one device, holding its id, address, model name and port. The constructor
  /// sets them once and read-only properties expose them. Nothing checks the values for null or
  /// range.
  /// </summary>
  public class DeviceInfo
  {
    private readonly int _port;
    private readonly string _address;
    private readonly string _id;
    private readonly string _model;

    public DeviceInfo(string id, string address, string model, int port)
    {
      this._id = id;
      this._address = address;
      this._port = port;
      this._model = model;
    }


    #region Public members

    public int Port
    {
      get { return _port; }
    }

    public string Address
    {
      get { return _address; }
    }

    public string Id
    {
      get { return _id; }
    }

    public string Model
    {
      get { return _model; }
    }
    
    #endregion
  }
