/*
 * Describes the tampering plugin to the host. Id returns the same Guid as the class attribute,
 * Name is localized and Vendor is a fixed string. Initialize registers TamperingAlertEvent as an
 * external event.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;

[Guid("2da2778d-cb72-4117-a486-40286100893a")]
internal class TamperingCommonPlugin : IPlugin
{
    public Guid Id
    {
        get { return new Guid("2da2778d-cb72-4117-a486-40286100893a"); }
    }

    public string Name
    {
        get { return Localization.Strings.Plugins.Tampering.TamperingPluginName; }
    }

    public string Vendor
    {
        get { return "Contoso Vision Ltd."; }
    }

    public void Initialize(IPluginHost host)
    {
        host.RegisterExternalEvent(typeof(Tampering.Common.TamperingAlertEvent));
    }
}
