/// <summary>
/// Extends RpcCall, so besides error and token it also serializes method, params, id and session.
/// </summary>
public class LoginResponse2 : RpcCall
{
private ErrorInfo _error;
[Newtonsoft.Json.JsonPropertyAttribute("error")]
public ErrorInfo Error {
  get {
    return this._error;
  }
  set {
    this._error = value;
  }
}
private string _token;
[Newtonsoft.Json.JsonPropertyAttribute("token")]
public string Token {
  get {
    return this._token;
  }
  set {
    this._token = value;
  }
}
}
