/// <summary>
/// Models a reply with an id, a session string, a nullable result flag and a params object
/// deserialized as FindResult.
/// </summary>
public class ExecutionResponse
{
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
private FindResult _params;
[Newtonsoft.Json.JsonPropertyAttribute("params")]
public FindResult Params {
  get {
    return this._params;
  }
  set {
    this._params = value;
  }
}
/// <summary>
/// Nullable so that an absent or null result stays null rather than collapsing to false.
/// </summary>
private System.Nullable<bool> _result;
[Newtonsoft.Json.JsonPropertyAttribute("result")]
public System.Nullable<bool> Result {
  get {
    return this._result;
  }
  set {
    this._result = value;
  }
}
private string _session;
[Newtonsoft.Json.JsonPropertyAttribute("session")]
public string Session {
  get {
    return this._session;
  }
  set {
    this._session = value;
  }
}
}
