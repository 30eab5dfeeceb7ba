/// <summary>
/// The features this server's licence leaves out, as the configuration storage sees them: with the videowall left
/// out, an unlicensed videowall is only noted at debug level and the storage's backup keeps no videowall; with
/// monitoring left out, nothing is reported to the monitoring service.
/// </summary>
public class DisabledFeaturesInfo
{
    [Newtonsoft.Json.JsonProperty("VideowallDisabled")]
    private readonly bool _videowallDisabled;
    [Newtonsoft.Json.JsonProperty("MonitoringDisabled")]
    private readonly bool _monitoringDisabled;
    [Newtonsoft.Json.JsonProperty("RestApiDisabled")]
    private readonly bool _restApiDisabled;

    /// <summary>The REST API (/configure) is a licensed feature too: left out unless a licence says otherwise.</summary>
    public DisabledFeaturesInfo(bool videowallDisabled, bool monitoringDisabled, bool restApiDisabled = true)
    {
        _restApiDisabled = restApiDisabled;
        _videowallDisabled = videowallDisabled;
        _monitoringDisabled = monitoringDisabled;
    }

    public bool IsVideowallDisabled()
    {
        return _videowallDisabled;
    }

    public bool IsMonitoringDisabled()
    {
        return _monitoringDisabled;
    }

    public bool IsRestApiDisabled()
    {
        return _restApiDisabled;
    }
}
