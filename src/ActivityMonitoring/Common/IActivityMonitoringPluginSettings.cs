namespace ActivityMonitoring.Common
{
    /// <summary>The activity monitoring analyst's channel settings (ActivityMonitoringSettings).</summary>
    public interface IActivityMonitoringPluginSettings
    {
    }
}
