/*
 * Registers the analyst client with the host, then registers the real-time visualiser for that
 * same analyst.
 */
using System;
using System.Collections.Generic;
using Gardalor;

[System.Runtime.InteropServices.Guid("72AE892A-740D-4615-9141-2053C56756FE")]
sealed class InteractiveSearchClientPlugin : IPlugin
{
    public Guid Id => new Guid("72AE892A-740D-4615-9141-2053C56756FE");

    public string Name => "InteractiveSearch.Client";

    public string Author => "Example Vendor, LLC";

    public void Initialize(IPluginHost host)
    {
        host.RegisterAnalystClient(typeof(InteractiveSearchAnalystClient));
        // This GUID matches the Guid attribute on `InteractiveSearchAnalystClient`, which is how
        // the visualiser is tied to that analyst.
        var analystIdialog = new List<Guid>
        {
            Guid.Parse("11EA4B56-559B-4AB7-B8A7-80EB116BF56D")
        };
        host.RegisterRTVisualizer(typeof(InteractiveSearchPluginVisualiser), analystIdialog);
    }
}
