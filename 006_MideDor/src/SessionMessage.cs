/// <summary>
/// Base holding a long id and a string session; LongResultResponse builds on it by adding a result.
/// </summary>
public class SessionMessage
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
