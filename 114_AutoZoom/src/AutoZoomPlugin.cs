/*
 * Plugin entry point with a fixed identity: on initialization it registers the auto-zoom event
 * type with the host, so events carrying a zoom rectangle can be raised.
 */
using Gardalor;
using AutoZoom;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using Localization;
using Strings = Localization.Strings;

[Guid("a82d87c3-7cf2-421d-aa70-4a6583d1e0c6")]
class AutoZoomEventPlugin : IPlugin
{
    public Guid Id
    {
        // Returns the same value as the class Guid attribute, so the two must be kept equal.
        get { return new Guid("a82d87c3-7cf2-421d-aa70-4a6583d1e0c6"); }
    }

    public string Name
    {
        get { return Strings.Plugins.AutoZoom.AutoZoomPluginName; }
    }

    public string ProviderName
    {
        get { return "Northwind Video"; }
    }

    public void Initialize(IPluginHost host)
    {
        host.RegisterExternalEvent(typeof(AutoZoomEvent));
    }
}

