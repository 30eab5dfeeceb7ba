/*
 * Plugin entry point. Initialize keeps the host's log manager in a static property that other code
 * can read. It then registers AutoZoomAnalystClient with the host and registers AutoZoomVisualiser
 * as a real-time visualiser whose profile list holds only that client's GUID.
 */
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Collections;
using Gardalor.GUI;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AutoZoom.Client;
using AutoZoom.Client.Visualisator;
using GUISDK.Themes;
using Localization;

[Guid("7ea8aaaf-58ee-444b-ba89-f44fe458de1a")]
internal class AutoZoomPlugin : IPlugin
{
    public Guid Id
    {
        // Returns the same value as the class's Guid attribute; change both together or the two
        // identities drift apart.
        get { return new Guid("7ea8aaaf-58ee-444b-ba89-f44fe458de1a"); }
    }

    public string Name
    {
        get { return Strings.Plugins.AutoZoom.AutoZoomPluginName; }
    }

    /// <summary>
    /// Stays null until Initialize runs, so readers must not use it earlier.
    /// </summary>
    internal static IMcLogMgr LogManager { get; private set; }

    public string VendorName => "Macroscop";

    public void Initialize(IPluginHost host)
    {
        LogManager = host.GetLogManager();

        //регистрация модуля видеоаналитика как визуализатора
        host.RegisterAnalystClient(typeof(AutoZoomAnalystClient));

        //регистрация визуализатора компоненты
        var visualizerProfiles = new List<Guid> {typeof(AutoZoomAnalystClient).GUID};
        host.RegisterRTVisualizer(typeof(AutoZoomVisualiser), visualizerProfiles);
    }
}
