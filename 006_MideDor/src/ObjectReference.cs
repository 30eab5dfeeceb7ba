/// <summary>
/// An RpcCall that also carries a long id under the key object.
/// </summary>
public class ObjectReference : RpcCall
{
private long _objectId;
[Newtonsoft.Json.JsonPropertyAttribute("object")]
public long ObjectId {
  get {
    return this._objectId;
  }
  set {
    this._objectId = value;
  }
}
}
