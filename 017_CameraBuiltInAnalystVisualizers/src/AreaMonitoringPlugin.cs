/*
 * Declares the area monitoring plugin with a fixed identity and name. Its Initialize registers
 * AreaMonitoringVisualizer with the host as the real-time visualizer for the AreaMonitoring
 * analysis type only.
 */
using System;
using System.Collections.Generic;
using Gardalor;

internal class AreaMonitoringPlugin : IPlugin
{
    #region Implementation of IPlugin

    public Guid Id => new Guid("F4F069C4-1909-4A1D-B120-B6B7357B75B7");

    public string Name => "Camera area monitoring plugin";

    public string Description => string.Empty;

    #endregion Implementation of IPlugin

    #region Implementation of IPlugin

    public void Initialize(IPluginHost host)
    {
        var availableEventTypes = new List<Guid>
        {
            AnalysisTypes.AreaMonitoring
        };

        host.RegisterRTVisualizer(typeof(AreaMonitoringVisualizer), availableEventTypes);
    }
    #endregion Implementation of IPlugin
}
