/// <summary>
/// Adds a params value deserialized as ConfigResponse to the members inherited from
/// BooleanResponse.
/// </summary>
public class RpcRequest : BooleanResponse
{
private ConfigResponse _params;
[Newtonsoft.Json.JsonPropertyAttribute("params")]
public ConfigResponse Params {
  get {
    return this._params;
  }
  set {
    this._params = value;
  }
}
}
