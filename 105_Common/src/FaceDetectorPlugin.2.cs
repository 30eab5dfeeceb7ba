/*
 * Identifies the face detector plugin to its host and, in Initialize, stores the host's services,
 * registers the FaceDetectedEvent type and stores a plugin host factory.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Localization;

[Guid("A8961185-C0D5-4C74-BCF3-0596E4F3DAEF")]
internal sealed class FaceDetectorPlugin : IPlugin
{
    public Guid Id
    {
        // Same value as the Guid attribute on the class.
        get { return new Guid("A8961185-C0D5-4C74-BCF3-0596E4F3DAEF"); }
    }

    public string Name
    {
        get { return Strings.Configurator.ChannelTab.FaceDetector; }
    }

    public string Publisher
    {
        get { return "Example Vendor, LLC"; }
    }

    public void Initialize(IPluginHost host)
    {
        PluginServices.SetUpServices(host);
        host.RegisterExternalEvent(typeof(FaceDetectedEvent));

        HostFactoryRegistry.SetUpHostFactory(host);
    }
}
