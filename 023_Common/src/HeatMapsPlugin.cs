/*
 * Plugin entry point whose Id repeats the Guid on its class attribute. Initialize hands the host
 * to PluginContext first, then registers the two heat map event types with it.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using HeatMaps.Common;
using HeatMaps.Logic;

[Guid("1C8EF689-8B68-4E60-ADD7-F95F8F55E84D")]
class HeatMapsPlugin : IPlugin
{
    #region Implementation of IPlugin

    public Guid Id
    {
        get { return new Guid("1C8EF689-8B68-4E60-ADD7-F95F8F55E84D"); }
    }

    public string Name
    {
        get { return "HeatMaps.Common"; }
    }

    public string Vendor
    {
        get { return "Example Vendor Ltd."; }
    }

    public void Initialize(IPluginHost host)
    {
        PluginContext.Initialize(host);
        host.RegisterExternalEvent(typeof(HeatMapDbDumpEvent));
        host.RegisterExternalEvent(typeof(HeatMapBackgroundEvent));
    }

    #endregion
}
