/// <summary>
/// Holds an endpoint's id, host, path and port as read-only values set once in the constructor. The
/// constructor takes them in the order id, host, path, port, which differs from the field order.
/// </summary>
public class ServiceEndpoint2
{
    private readonly int _port;
    private readonly string _host;
    private readonly string _id;
    private readonly string _path;

    public ServiceEndpoint2(string id, string host, string path, int port)
    {
        this._id = id;
        this._host = host;
        this._port = port;
        this._path = path;
    }

    public int Port
    {
        get
        {
            return this._port;
        }
    }

    public string Host
    {
        get
        {
            return this._host;
        }
    }

    public string Id
    {
        get
        {
            return this._id;
        }
    }

    public string Path
    {
        get
        {
            return this._path;
        }
    }
}
