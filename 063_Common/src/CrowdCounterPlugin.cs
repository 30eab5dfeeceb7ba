/*
 * Reports a fixed identity, localized name and platform name for the crowd counter plugin. On
 * initialization it passes the host to PluginServices, then registers three external event types
 * with it.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using CrowdCounter.Common;
using Localization;
using Strings = Localization.Strings;

[GuidAttribute("7abf184f-6ec2-44b5-9b16-f227169381b3")]
class CrowdCounterCommonPlugin : IPlugin
{
    public Guid Id
    {
        get
        {
            // Same value as the GuidAttribute on the class, so change both together.
            return new Guid("7abf184f-6ec2-44b5-9b16-f227169381b3");
        }
    }

    public string Name
    {
        get
        {
            return Strings.Plugins.CrowdCounter.CrowdCounterPluginName;
        }
    }

    public string PlatformName
    {
        get
        {
            return "ExampleVendor";
        }
    }

    public void Initialize(IPluginHost host)
    {
        PluginServices.InitializeHost(host);

        host.RegisterExternalEvent(typeof(CrowdCountEvent));
        host.RegisterExternalEvent(typeof(CrowdCountAlertEvent));
        host.RegisterExternalEvent(typeof(CrowdCountVisEvent));
    }
}
