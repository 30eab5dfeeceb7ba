/*
 * Registers the analyst client, then registers a real-time visualizer bound to that client's GUID.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor;

[Guid("70445300-C955-414F-B8E1-C4C15CEFCF55")]
internal sealed class MotionBlurPlugin : IPlugin
{
    public Guid Id
    {
        // Returns the same GUID as the class attribute, so the two must be changed together.
        get { return new Guid("70445300-C955-414F-B8E1-C4C15CEFCF55"); }
    }

    public String Name
    {
        get { return "MotionBlur.Client"; }
    }

    public string Company
    {
        get { return "Contoso Software"; }
    }

    public void Initialize(IPluginHost host)
    {
        host.RegisterAnalystClient(typeof(MotionBlurAnalystClient));

        var analystClients = new List<Guid> { typeof(MotionBlurAnalystClient).GUID };
        host.RegisterRTVisualizer(typeof(MotionBlurVisualizer), analystClients);
    }
}
