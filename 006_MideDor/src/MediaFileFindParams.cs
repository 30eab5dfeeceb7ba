/// <summary>
/// Wraps a MediaFileQuery so it serializes under the condition key.
/// </summary>
public class MediaFileFindParams
{
private MediaFileQuery _condition;
[Newtonsoft.Json.JsonPropertyAttribute("condition")]
public MediaFileQuery Condition {
  get {
    return this._condition;
  }
  set {
    this._condition = value;
  }
}
}
