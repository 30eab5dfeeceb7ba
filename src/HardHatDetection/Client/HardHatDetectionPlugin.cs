/*
 * Plugin entry point: when the host calls Initialize, it sets up logging and registers this
 * plugin's analyst client type and real-time visualizer type with the host.
 */
using Gardalor;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace HardHatDetection.Client
{
    [Guid("BEC05C55-2AEF-44FA-B46C-CB541949B1B2")]
    public class HardHatDetectionPlugin : IPlugin
    {
        public Guid Id => new Guid("BEC05C55-2AEF-44FA-B46C-CB541949B1B2");


        public string Name => "HardHatDetection.Client";

        public string Vendor => "Example Vision, LLC";

        public void Initialize(IPluginHost host)
        {
            LogProvider.Initialize(host);

            host.RegisterAnalystClient(typeof(HardHatVideoAnalystClient));

            // The visualizer is tied to this GUID, and HardHatVisualizer reads channel settings
            // under the same GUID, so both places must change together.
            var supportPluginGuids = new List<Guid> { Guid.Parse("AC4507D5-3F91-43B2-BD43-7832E7A984AD") };
            host.RegisterRTVisualizer(typeof(HardHatVisualizer), supportPluginGuids);
        }
    }
}
