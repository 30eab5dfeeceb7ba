/// <summary>
/// Carries a numeric code and a text message under the keys code and message; a missing code
/// deserializes as 0.
/// </summary>
public class ErrorInfo
{
private long _code;
[Newtonsoft.Json.JsonPropertyAttribute("code")]
public long Code {
  get {
    return this._code;
  }
  set {
    this._code = value;
  }
}
private string _message;
[Newtonsoft.Json.JsonPropertyAttribute("message")]
public string Message {
  get {
    return this._message;
  }
  set {
    this._message = value;
  }
}
}
