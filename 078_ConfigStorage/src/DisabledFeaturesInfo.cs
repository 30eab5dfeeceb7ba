/// <summary>
/// The features this server's licence leaves out, as the configuration storage sees them: with the videowall left
/// out, an unlicensed videowall is only noted at debug level and the storage's backup keeps no videowall; with
/// monitoring left out, nothing is reported to the monitoring service.
/// </summary>
public class DisabledFeaturesInfo
{
    private readonly bool _videowallDisabled;
    private readonly bool _monitoringDisabled;

    public DisabledFeaturesInfo(bool videowallDisabled, bool monitoringDisabled)
    {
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
}
