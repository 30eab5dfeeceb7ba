/// <summary>
/// Holds user name, password and client type as plain strings under the camelCase keys userName,
/// password and clientType, with no validation or encoding applied.
/// </summary>
public class LoginParams {
private string _userName;
[Newtonsoft.Json.JsonPropertyAttribute("userName")]
public string UserName {
  get {
    return this._userName;
  }
  set {
    this._userName = value;
  }
}
private string _password;
[Newtonsoft.Json.JsonPropertyAttribute("password")]
public string Password {
  get {
    return this._password;
  }
  set {
    this._password = value;
  }
}
private string _clientType;
[Newtonsoft.Json.JsonPropertyAttribute("clientType")]
public string ClientType {
  get {
    return this._clientType;
  }
  set {
    this._clientType = value;
  }
}
}
