/*
 * Answers the "getdeviceinfo" request by building a CameraControllerInfo from fixed literals, a
 * model name from ArchiveFlags and the server id from the injected config reader, then sending it.
 * The other classes hold response data only. Newtonsoft JsonProperty attributes give their
 * properties lowercase or snake_case JSON names.
 */
using System;

/// <summary>
/// The attribute registers this processor under the request name "getdeviceinfo" with NeedAuth set
/// to false.
/// </summary>
[Gardalor.ClientServer.RawRequestProcessorRegInfoAttribute(NeedAuth = false, RequestName = "getdeviceinfo", RequestProcessorType = typeof(GetDeviceInfoRequestProcessor))]
class GetDeviceInfoRequestProcessor : DortevikRequestProcessorBase {
    private readonly Gardalor.ConfigProviding.ISingleServerConfigReader _serverConfigReader;

    /// <summary>
    /// The settings cache and license reader go only to the base class; this class keeps only the
    /// config reader, which it needs for the serial number.
    /// </summary>
    public GetDeviceInfoRequestProcessor(Gardalor.ConfigProviding.ISingleServerConfigReader serverConfigReader,
        Gardalor.Config.ConfigProviding.IServerSettingsCache serverSettingsCache,
        Gardalor.Config.ILicenseParametersReader licenseParametersReader)
        : base(serverSettingsCache, licenseParametersReader) {
        _serverConfigReader = serverConfigReader;
    }

    protected override void HandleRequest() {
        // ServerConfigStorage returns Guid.Empty when its id file cannot be read, and that value
        // becomes the serial number unchanged.
        Guid serverId = _serverConfigReader.TryGetServerId();

        // Only Model and SerialNumber vary between calls, so serial_number identifies the server
        // rather than a piece of hardware.
        var cameraControllerInfo = new CameraControllerInfo{
                                       FirmwareVersion = "3.5.34",
                                       Vendor = "Northwind Video Systems Ltd",
                                       Model = ArchiveFlags.GetModelName(),
                                       SerialNumber = serverId,
                                       PtzStatus = "supported",
                                   };

        // The CameraControllerInfo is sent with HTTP 200 and serialized under the snake_case names set on
        // its properties.
        SendResponse(cameraControllerInfo, System.Net.HttpStatusCode.OK);
    }
}

/// <summary>
/// Integer coordinates that serialize as "x", "y" and "z".
/// </summary>
class Point3D {
    [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "x")]
    public int X {
        get { return _x; }
        set { _x = value; }
    }

    private int _x;

    [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "y")]
    public int Y {
        get { return _y; }
        set { _y = value; }
    }

    private int _y;

    [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "z")]
    public int Z {
        get { return _z; }
        set { _z = value;}
    }

    private int _z;
}


/// <summary>
/// Carries a single text field that serializes as "error_message".
/// </summary>
class ErrorResponse2 {
    [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "error_message")]
    public string Message {
        get { return _message; }
        set { _message = value; }
    }

    private string _message;
}


/// <summary>
/// Both bounds are longs; their unit is not fixed here.
/// </summary>
class TimeRange {
    [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "from")]
    public long From {
        get { return _from; }
        set { _from = value; }
    }

    private long _from;

    [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "to")]
    public long To {
        get { return _to; }
        set { _to = value; }
    }

    private long _to;
}


/// <summary>
/// The JSON key is "cameraid" although the property is ChannelId.
/// </summary>
class CameraArchiveRanges {
    [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "cameraid")]
    public Guid ChannelId {
        get { return _channelId;  }
        set { _channelId = value; }
    }

    private Guid _channelId;

    /// <summary>
    /// The getter returns a list created when the object is made, so callers add ranges to it
    /// instead of replacing it; by default Newtonsoft also fills this existing list when
    /// deserializing.
    /// </summary>
    [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "ranges")]
    public System.Collections.Generic.List<TimeRange> Ranges {
        get { return _ranges; }
    }

    private readonly System.Collections.Generic.List<TimeRange> _ranges = new System.Collections.Generic.List<TimeRange>();
}


/// <summary>
/// Carries a single string that serializes as "rtspurl".
/// </summary>
class CameraStreamInfo {
    [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "rtspurl")]
    public string RtspUrl {
        get { return _rtspUrl; }
        set { _rtspUrl = value; }
    }

    private string _rtspUrl;
}


class CameraControllerInfo {
    [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "firmware_version")]
    public string FirmwareVersion {
        get { return _firmwareVersion; }
        set { _firmwareVersion = value; }
    }

    private string _firmwareVersion;

    [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "vendor")]
    public string Vendor {
        get { return _vendor; }
        set { _vendor = value; }
    }

    private string _vendor;

    [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "model")]
    public string Model {
        get { return _model; }
        set { _model = value; }
    }

    private string _model;

    [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "serial_number")]
    public Guid SerialNumber {
        get { return _serialNumber; }
        set { _serialNumber = value; }
    }

    private Guid _serialNumber;

    [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "ptz_status")]
    public string PtzStatus {
        get { return _ptzStatus; }
        set { _ptzStatus = value; }
    }

    private string _ptzStatus;
}


class CameraListResponse {
    [Newtonsoft.Json.JsonPropertyAttribute(PropertyName = "cameras")]
    public System.Collections.Generic.IEnumerable<ChannelStatusInfo> Cameras {
        get { return _cameras; }
        set { _cameras = value; }
    }

    private System.Collections.Generic.IEnumerable<ChannelStatusInfo> _cameras;
}
