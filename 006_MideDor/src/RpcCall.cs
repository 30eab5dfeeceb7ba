/// <summary>
/// Base for RPC messages, carrying method, params, id and session; LoginResponse2 and
/// ObjectReference extend it.
/// </summary>
public class RpcCall
{
private string _method;
[Newtonsoft.Json.JsonPropertyAttribute("method")]
public string Method {
  get {
    return this._method;
  }
  set {
    this._method = value;
  }
}
/// <summary>
/// Typed object, so params serialize by their runtime type and deserialize as raw JSON tokens;
/// session is typed object too.
/// </summary>
private object _params;
[Newtonsoft.Json.JsonPropertyAttribute("params")]
public object Params {
  get {
    return this._params;
  }
  set {
    this._params = value;
  }
}
private long _id;
[Newtonsoft.Json.JsonPropertyAttribute("id")]
public long Id {
  get {
    return this._id;
  }
  set {
    this._id = value;
  }
}
private object _session;
[Newtonsoft.Json.JsonPropertyAttribute("session")]
public object Session {
  get {
    return this._session;
  }
  set {
    this._session = value;
  }
}
}
