/// <summary>
/// Describes one media file record whose JSON keys are PascalCase, unlike the camelCase keys of the
/// other messages. Numeric fields are long, two flags are bool, the start and end times are
/// DateTimeOffset, and five members are typed object so Newtonsoft.Json fills them with whatever
/// shape the JSON holds. Every property is a plain pass-through to its backing field.
/// </summary>
public class MediaFileInfo2
{
private long _channel;
[Newtonsoft.Json.JsonPropertyAttribute("Channel")]
public long Channel {
  get {
    return this._channel;
  }
  set {
    this._channel = value;
  }
}
private long _cluster;
[Newtonsoft.Json.JsonPropertyAttribute("Cluster")]
public long Cluster {
  get {
    return this._cluster;
  }
  set {
    this._cluster = value;
  }
}
/// <summary>
/// Compressed and Redundant default to false when their keys are missing, so absence and an
/// explicit false look the same.
/// </summary>
private bool _compressed;
[Newtonsoft.Json.JsonPropertyAttribute("Compressed")]
public bool Compressed {
  get {
    return this._compressed;
  }
  set {
    this._compressed = value;
  }
}
private long _cutLength;
[Newtonsoft.Json.JsonPropertyAttribute("CutLength")]
public long CutLength {
  get {
    return this._cutLength;
  }
  set {
    this._cutLength = value;
  }
}
private long _disk;
[Newtonsoft.Json.JsonPropertyAttribute("Disk")]
public long Disk {
  get {
    return this._disk;
  }
  set {
    this._disk = value;
  }
}
/// <summary>
/// Duration is stored as sent; it is not computed from StartTime and EndTime, and nothing checks
/// that they agree.
/// </summary>
private long _duration;
[Newtonsoft.Json.JsonPropertyAttribute("Duration")]
public long Duration {
  get {
    return this._duration;
  }
  set {
    this._duration = value;
  }
}
/// <summary>
/// A non-nullable DateTimeOffset: a missing EndTime yields default(DateTimeOffset), while a JSON
/// null here makes Newtonsoft.Json throw during deserialization; StartTime behaves the same way.
/// </summary>
private System.DateTimeOffset _endTime;
[Newtonsoft.Json.JsonPropertyAttribute("EndTime")]
public System.DateTimeOffset EndTime {
  get {
    return this._endTime;
  }
  set {
    this._endTime = value;
  }
}
/// <summary>
/// Typed object, so a JSON object or array arrives as a JObject or JArray and callers must inspect
/// its runtime type before use.
/// </summary>
private object _events;
[Newtonsoft.Json.JsonPropertyAttribute("Events")]
public object Events {
  get {
    return this._events;
  }
  set {
    this._events = value;
  }
}
private string _filePath;
[Newtonsoft.Json.JsonPropertyAttribute("FilePath")]
public string FilePath {
  get {
    return this._filePath;
  }
  set {
    this._filePath = value;
  }
}
private object _flags;
[Newtonsoft.Json.JsonPropertyAttribute("Flags")]
public object Flags {
  get {
    return this._flags;
  }
  set {
    this._flags = value;
  }
}
/// <summary>
/// Length and CutLength are independent values; no code here derives one from the other.
/// </summary>
private long _length;
[Newtonsoft.Json.JsonPropertyAttribute("Length")]
public long Length {
  get {
    return this._length;
  }
  set {
    this._length = value;
  }
}
private long _overwrites;
[Newtonsoft.Json.JsonPropertyAttribute("Overwrites")]
public long Overwrites {
  get {
    return this._overwrites;
  }
  set {
    this._overwrites = value;
  }
}
private long _partition;
[Newtonsoft.Json.JsonPropertyAttribute("Partition")]
public long Partition {
  get {
    return this._partition;
  }
  set {
    this._partition = value;
  }
}
private bool _redundant;
[Newtonsoft.Json.JsonPropertyAttribute("Redundant")]
public bool Redundant {
  get {
    return this._redundant;
  }
  set {
    this._redundant = value;
  }
}
private long _repeat;
[Newtonsoft.Json.JsonPropertyAttribute("Repeat")]
public long Repeat {
  get {
    return this._repeat;
  }
  set {
    this._repeat = value;
  }
}
private System.DateTimeOffset _startTime;
[Newtonsoft.Json.JsonPropertyAttribute("StartTime")]
public System.DateTimeOffset StartTime {
  get {
    return this._startTime;
  }
  set {
    this._startTime = value;
  }
}
private object _summary;
[Newtonsoft.Json.JsonPropertyAttribute("Summary")]
public object Summary {
  get {
    return this._summary;
  }
  set {
    this._summary = value;
  }
}
private long _summaryOffset;
[Newtonsoft.Json.JsonPropertyAttribute("SummaryOffset")]
public long SummaryOffset {
  get {
    return this._summaryOffset;
  }
  set {
    this._summaryOffset = value;
  }
}
/// <summary>
/// Like Events, Flags, Summary and WorkDir, Type is typed object and keeps the raw JSON shape.
/// </summary>
private object _type;
[Newtonsoft.Json.JsonPropertyAttribute("Type")]
public object Type {
  get {
    return this._type;
  }
  set {
    this._type = value;
  }
}
private object _workDir;
[Newtonsoft.Json.JsonPropertyAttribute("WorkDir")]
public object WorkDir {
  get {
    return this._workDir;
  }
  set {
    this._workDir = value;
  }
}
/// <summary>
/// WorkDirSN is a long kept separate from the object-typed WorkDir.
/// </summary>
private long _workDirSN;
[Newtonsoft.Json.JsonPropertyAttribute("WorkDirSN")]
public long WorkDirSN {
  get {
    return this._workDirSN;
  }
  set {
    this._workDirSN = value;
  }
}
}
