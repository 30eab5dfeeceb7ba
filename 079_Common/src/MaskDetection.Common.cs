/*
 * Identifies the plugin to the host by fixed Id, Name and Vendor values; Initialize first stores
 * the host's services in PluginServices, then registers six event types as external events.
 */
using Gardalor;
using MaskDetection.Common;
using MaskDetection.Common.Events;
using System;
using System.Runtime.InteropServices;

[Guid("6BD43794-EB8D-4531-BDA2-1660793BD025")]
internal sealed class MaskDetectionPlugin : IPlugin
{
    #region Public Properties
    public Guid Id
    {
        // Returns the same GUID as the class's Guid attribute, so the two must change together.
        get { return new Guid("6BD43794-EB8D-4531-BDA2-1660793BD025"); }
    }
    public string Name
    {
        get { return "MaskDetection.Common"; }
    }
    public string Vendor
    {
        get { return "Contoso Vision Systems"; }
    }
    #endregion

    #region Public Methods
    public void Initialize(IPluginHost host)
    {
        // Runs before the registrations, so the static services are set by then.
        PluginServices.InitializeHost(host);

        host.RegisterExternalEvent(typeof(MaskDetectionVisualizationEvent));
        host.RegisterExternalEvent(typeof(MaskDetectionAlertEvent));
        host.RegisterExternalEvent(typeof(ModuleNotInstalled));
        host.RegisterExternalEvent(typeof(NnEngineNotInitializedEvent));
        host.RegisterExternalEvent(typeof(MaskDetectionDebugTrajEvent));
        host.RegisterExternalEvent(typeof(FpsEvent));
    }
    #endregion
}
