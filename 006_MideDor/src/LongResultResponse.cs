/// <summary>
/// Adds a long result to the id and session from SessionMessage.
/// </summary>
public class LongResultResponse : SessionMessage
{
private long _result;
[Newtonsoft.Json.JsonPropertyAttribute("result")]
public long Result {
  get {
    return this._result;
  }
  set {
    this._result = value;
  }
}
}
