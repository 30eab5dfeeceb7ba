/*
 * Declares the line crossing plugin with a fixed identity and name. Its Initialize registers
 * LineCrossingVisualizer with the host as the real-time visualizer for the LineCrossingDetection
 * analysis type only.
 */
using System;
using System.Collections.Generic;
using Gardalor;

public class LineCrossingPlugin : IPlugin
{
    #region Implementation of IPlugin

    public Guid Id => new Guid("3E55966B-919D-4563-B173-08EDE32C4D25");

    public string Name => "Line Crossing Detection";

    public string Description => string.Empty;

    #endregion Implementation of IPlugin

    #region Implementation of IPlugin

    public void Initialize(IPluginHost host)
    {
        var availableEventTypes = new List<Guid>
        {
            AnalysisTypes.LineCrossingDetection
        };

        host.RegisterRTVisualizer(typeof(LineCrossingVisualizer), availableEventTypes);
    }

    #endregion Implementation of IPlugin
}
