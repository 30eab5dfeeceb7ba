/*
 * Client plugin entry point. Initialize stores the host's application info in
 * SmokeFireHostContext. It then registers the fire and smoke visualisers for the analyst whose id
 * matches the Guid attribute of SmokeFireDetectorAnalystClient, and finally registers that analyst
 * client.
 */
using Gardalor;
using Gardalor.Analysis;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using GUISDK.EditorsSpecialized;
using GUISDK.Themes;
using Localization;
using Strings = Localization.Strings;
using SmokeFireDetector.Client.Configurator;
using SmokeFireDetectorLogic;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

[System.Runtime.InteropServices.Guid("29962209-E2C7-4B0A-AC2A-A1581FD4EE4F")]
public class SmokeFireDetectorClientPlugin : IPlugin
{
    /// <summary>
    /// Matches the class's Guid attribute; a new Guid is built on each read.
    /// </summary>
    public Guid Id => new Guid("29962209-E2C7-4B0A-AC2A-A1581FD4EE4F");

    public string Name => Strings.Plugins.SmokeFireDetector.PluginName + ". Client.";

    public string TargetSystemName => "Macroscop";

    public void Initialize(IPluginHost host)
    {
        SmokeFireHostContext.AppInfo = host.GetAppInfo();

        var analystPluginIdList = new List<Guid> { Guid.Parse("F41B3543-2738-4D8B-9FCE-E2399A7E9220") };

        host.RegisterRTVisualizer(typeof(FireVisualiser), analystPluginIdList);
        host.RegisterRTVisualizer(typeof(SmokeVisualiser), analystPluginIdList);

        host.RegisterAnalystClient(typeof(SmokeFireDetectorAnalystClient));
    }
}
