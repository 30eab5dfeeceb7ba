/*
 * Plugin entry point that the host initializes. Initialize stores the host's "AutoVPRS" logger and
 * app info in static fields of PlateRecognitionCommon, so they are set before anything else runs.
 * It then registers the PlateAnalyst type, but only when PluginCommon.IsModuleAvailiable returns
 * true. Id returns the same GUID as the class's Guid attribute, and Name joins two localized
 * strings with periods.
 */
using PlateRecognition.Common;
using PlateRecognition.Common.Settings.Calvara.Feature;
using System;
using System.Runtime.InteropServices;
using Localization;
using AutoVPRSPlugin;
using Gardalor;

/// <summary>Плагин AutoVPRS.</summary>
[Guid("5E5767E8-F848-48FD-974C-C04E5CA187AA")]
public class AutoVprsPluginEntry : IPlugin
{
    /// <inheritdoc cref="IPlugin.Id" />
    public Guid Id
    {
        get
        {
            return new Guid("5E5767E8-F848-48FD-974C-C04E5CA187AA");
        }
    }

    /// <inheritdoc cref="IPlugin.Name" />
    public string Name => Strings.AutoVPRSPlugin.Name + ". " + Strings.AutoVPRSPlugin.CalvaraPluginName + ".";

    /// <summary>Vendor system name.</summary>
    public string Vendor => "Macroscop";

    /// <inheritdoc cref="IPlugin.Initialize" />
    public void Initialize(IPluginHost host)
    {
        PlateRecognitionCommon.Logger = host.GetLogManager().GetLogger("AutoVPRS");
        PlateRecognitionCommon.AppInfo = host.GetAppInfo();

        // Зарегистрировать анализатор.
        if (PluginCommon.IsModuleAvailiable())
        {
            host.RegisterAnalyst(typeof(PlateAnalyst));
        }
    }
}
