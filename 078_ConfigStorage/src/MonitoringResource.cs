/*
 * Reads and replaces the single monitoring configuration held in CommonConfig.MonitoringInfo. Get
 * converts it to REST form through the mapper. Put deserializes a RestMonitoringInfoDescription
 * and checks it in order: body present, MonitoringUrl set, servers selected, push interval
 * allowed. Only after all checks pass does it call the mapper's ModifyConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Action_;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;
using ConfigStorage.Rest.Configure.Objects.System;
using Newtonsoft.Json;

internal class MonitoringResource : RestResourceBase
{
    private readonly MonitoringConfigMapper _monitoringConfigMapper;
    /// <summary>
    /// These are the allowed values for MonitoringPushIntervalSeconds, and they are listed back to
    /// the caller in the rejection message.
    /// </summary>
    private readonly List<int> _possibleSendTestMonitoringInResponseWithDelaySeconds = new List<int> { 2, 5, 10, 30, 45 };

    public MonitoringResource(MonitoringConfigMapper monitoringConfigMapper)
    {
        _monitoringConfigMapper = monitoringConfigMapper;
    }

    public override void CheckAccessForProductType(DisabledFeaturesInfoProvider multiServerDisabledFeaturesInfoProvider, HttpRequestMethod httpMethod)
    {
        // Get and Put skip the product feature check; any other method goes through
        // CheckProductFeatureAvailable.
        if (httpMethod == HttpRequestMethod.Get || httpMethod == HttpRequestMethod.Put)
        {
            return;
        }

        CheckProductFeatureAvailable(multiServerDisabledFeaturesInfoProvider);
    }
    public override object Get(CommonConfig commonConfig)
    {
        MonitoringInfo monitoringInfo = commonConfig.MonitoringInfo;

        return _monitoringConfigMapper.ToRestMonitoringInfo(monitoringInfo);
    }

    public override object Put(CommonConfig config, string requestBody)
    {
        var restMonitoringSettings = JsonConvert.DeserializeObject<RestMonitoringInfoDescription>(requestBody);

        if (restMonitoringSettings == null)
        {
            throw new RestParsingException("No monitoring settings to modify");
        }

        if (restMonitoringSettings.MonitoringUrl == null)
        {
            throw new RestParsingException("MonitoringUrl cannot be empty");
        }

        // A non-empty ServerIds list or IncludeAllServers set to true is required. An empty list
        // with IncludeAllServers false or null is rejected, while a null list with
        // IncludeAllServers true passes.
        if ((restMonitoringSettings.ServerIds == null || !restMonitoringSettings.ServerIds.Any()) && restMonitoringSettings.IncludeAllServers != true)
        {
            throw new RestParsingException("ServerIds cannot be empty");
        }

        int sendTestMonitoringInResponseWithDelay = restMonitoringSettings.MonitoringPushIntervalSeconds;
        // For example, 15 is rejected with "Value 15 is incorrect. Valid values: 2, 5, 10, 30,
        // 45", while 30 passes.
        if (!_possibleSendTestMonitoringInResponseWithDelaySeconds.Contains(sendTestMonitoringInResponseWithDelay))
        {
            throw new RestParsingException($"Value {sendTestMonitoringInResponseWithDelay} is incorrect. Valid values: " + string.Join(", ", _possibleSendTestMonitoringInResponseWithDelaySeconds));
        }

       _monitoringConfigMapper.ModifyConfig(config, restMonitoringSettings);

        return string.Empty;
    }
}
