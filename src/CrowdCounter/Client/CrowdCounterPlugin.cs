/*
 * Registers the crowd counter plugin with the host. Logging is set up from the host first. Then a
 * real-time visualizer bound to a single channel ID, an analyst client and a report type are
 * registered.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Gardalor;
using CrowdCounter.Common;
using Localization;
using Strings = Localization.Strings;

namespace CrowdCounter.Client
{
    [Guid("65051ABD-6493-4078-A187-628A1E04FCEF")]
    internal class CrowdCounterPlugin : IPlugin
    {
        private static readonly Guid _id = new Guid("65051ABD-6493-4078-A187-628A1E04FCEF");

        public Guid Id => _id;
        public string Name => Strings.Plugins.CrowdCounter.CrowdCounterPluginName;
        public string Vendor => "Brirarel";
        
        public void Initialize(IPluginHost host)
        {
            PluginLogger.Initialize(host);

            // The channel list holds the same GUID literal as the class's Guid attribute and Id.
            var validChannels = new List<Guid> { Guid.Parse("65051ABD-6493-4078-A187-628A1E04FCEF") };

            host.RegisterRTVisualizer(typeof(CrowdCountVisualizer), validChannels);
            host.RegisterAnalystClient(typeof(PluginClient));
            host.RegisterReport(typeof(CrowdCounter.GUI.Report.CrowdCounterReport));
        }
    }
}
