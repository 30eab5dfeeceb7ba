/// <summary>
/// Pairs a found count with an Infos array of MediaFileInfo2; nothing here keeps Found equal to the
/// array length.
/// </summary>
public class FindResult
{
private long _found;
[Newtonsoft.Json.JsonPropertyAttribute("found")]
public long Found {
  get {
    return this._found;
  }
  set {
    this._found = value;
  }
}
private MediaFileInfo2[] _infos;
[Newtonsoft.Json.JsonPropertyAttribute("infos")]
public MediaFileInfo2[] Infos {
  get {
    return this._infos;
  }
  set {
    this._infos = value;
  }
}
}
