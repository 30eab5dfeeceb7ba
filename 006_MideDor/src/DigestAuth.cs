/// <summary>
/// Holds five string values that Newtonsoft.Json maps to the lowercase keys authorization,
/// encryption, mac, random and realm; each property simply reads or writes its private backing
/// field with no checks or conversion.
/// </summary>
public class DigestAuth {
private string _authorization;
[Newtonsoft.Json.JsonPropertyAttribute("authorization")]
public string Authorization {
  get {
    return this._authorization;
  }
  set {
    this._authorization = value;
  }
}
private string _encryption;
[Newtonsoft.Json.JsonPropertyAttribute("encryption")]
public string Encryption {
  get {
    return this._encryption;
  }
  set {
    this._encryption = value;
  }
}
private string _mac;
[Newtonsoft.Json.JsonPropertyAttribute("mac")]
public string Mac {
  get {
    return this._mac;
  }
  set {
    this._mac = value;
  }
}
/// <summary>
/// A key absent from the JSON leaves its property null.
/// </summary>
private string _random;
[Newtonsoft.Json.JsonPropertyAttribute("random")]
public string Random {
  get {
    return this._random;
  }
  set {
    this._random = value;
  }
}
private string _realm;
[Newtonsoft.Json.JsonPropertyAttribute("realm")]
public string Realm {
  get {
    return this._realm;
  }
  set {
    this._realm = value;
  }
}
}
