/*
 * Defines a plugin with a fixed identifier whose initialization registers the AutoZoomEvent type
 * with the host as an external event.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using AutoZoom;
using Localization;

[Guid("a82d87c3-7cf2-421d-aa70-4a6583d1e0c6")]
internal class AutoZoomPlugin : IPlugin
{
    /// <summary>
    /// Must match the Guid attribute above; each read builds a new Guid from the string.
    /// </summary>
    public Guid Id => new Guid("a82d87c3-7cf2-421d-aa70-4a6583d1e0c6");

    public string Name => Strings.Plugins.AutoZoom.AutoZoomPluginName;

    public string TypeName => "Macroscop";

    #region Методы IPlugin

    public void Initialize(IPluginHost host)
    {
        host.RegisterExternalEvent(typeof(AutoZoomEvent));
    }

    #endregion
}
