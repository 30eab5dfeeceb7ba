/*
 * Registers the plugin with the host. Initialize adds AbandonedObjectDetectorClient as the analyst
 * client and AbandonedObjectDetectorVisualiser as a real-time visualiser tied to one GUID.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using System.Runtime.InteropServices;
using Localization;
using Strings = Localization.Strings;

[Guid("511C5456-DE53-4F00-87B2-1FEB8E7CCE28")]
public class AbandonedObjectDetectorClientPlugin : IPlugin
{
    public Guid Id => new Guid("511C5456-DE53-4F00-87B2-1FEB8E7CCE28");

    public string Name => Strings.Plugins.AbandonedObjectDetector.PluginName + ".Client";

    public string SdkName => "Macroscop SDK";

    public void Initialize(IPluginHost host)
    {
        // This is the same value as the Guid attribute on AbandonedObjectDetectorClient, which
        // ties the visualiser to that client.
        Guid serverGuid = Guid.Parse("EDF48EE0-55B0-75C0-93A0-98E739AA6124");

        host.RegisterAnalystClient(typeof(AbandonedObjectDetectorClient));
        var attributeGuids = new List<Guid> {serverGuid};
        host.RegisterRTVisualizer(typeof(AbandonedObjectDetectorVisualiser), attributeGuids);
    }
}
