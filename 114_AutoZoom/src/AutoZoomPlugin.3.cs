/*
 * Declares a plugin with a fixed identifier and localized name, which registers one external event
 * type with the host when it initializes.
 */
using System;
using System.Runtime.InteropServices;

using Localization;

using Gardalor;

[Guid("a82d87c3-7cf2-421d-aa70-4a6583d1e0c6")]
class AutoZoomPlugin : Gardalor.IPlugin
{
    /// <summary>
    /// Must match the Guid attribute on the class; change both together.
    /// </summary>
    public Guid Id { get { return new Guid("a82d87c3-7cf2-421d-aa70-4a6583d1e0c6"); } }
    public string Name { get { return Localization.Strings.Plugins.AutoZoom.AutoZoomPluginName; } }
    public string Vendor { get { return "Macroscop"; } }

    public void Initialize(Gardalor.IPluginHost host)
    {
        host.RegisterExternalEvent(typeof(AutoZoom.AutoZoomEvent));
    }
}
