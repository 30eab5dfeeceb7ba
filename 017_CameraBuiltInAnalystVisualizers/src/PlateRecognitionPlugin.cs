/*
 * Plugin entry point that tells the host to use the type PlateRecognitionPlugin2 as the real-time
 * visualizer for events of the plate recognition analyst.
 */
using System;
using System.Collections.Generic;

using Gardalor;

public class PlateRecognitionPlugin : IPlugin
{
    public Guid Id => new Guid("CDF50D71-80FD-4033-93E9-7E8ED408A306");
    public string Name => "Camera plate recognition plugin";
    public string Description => string.Empty;
    
    public void Initialize(IPluginHost host)
    {
        var plugins = new List<Guid>
        {
            AnalystIds.PlateRecognitionAnalystId
        };

        host.RegisterRTVisualizer(typeof(PlateRecognitionPlugin2), plugins);
    }
}
