/*
 * Exposes the tampering plugin to the host. Its Id is the same fixed GUID as the class attribute,
 * and initialization registers the tampering alert event type as an external event.
 */
using System;
using System.Runtime.InteropServices;

[Guid("2da2778d-cb72-4117-a486-40286100893a")]
internal class TamperingPlugin : Gardalor.IPlugin {
    public Guid Id => new Guid("{2da2778d-cb72-4117-a486-40286100893a}");
    public string Name => Localization.Strings.Plugins.Tampering.TamperingPluginName;
    public string Vendor => "Example Vendor Inc.";

    public void Initialize(Gardalor.IPluginHost host) {
        host.RegisterExternalEvent(typeof(Tampering.Common.TamperingAlertEvent));
    }
}
