/*
 * Lets a host load the face detector plugin. Initialize registers FaceDetectedEvent as an external
 * event, then stores the host's plugin host factory in a static property. That property stays null
 * until Initialize runs and is replaced on each later call.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

using Localization;

[Guid("A8961185-C0D5-4C74-BCF3-0596E4F3DAEF")]
internal sealed class FaceDetectorPlugin : IPlugin
{
    /// <summary>
    /// Builds a new Guid equal to the class attribute's GUID on every read.
    /// </summary>
    public Guid Id { get { return new Guid("A8961185-C0D5-4C74-BCF3-0596E4F3DAEF"); } }
    public string Name
    {
        get { return Strings.Configurator.ChannelTab.FaceDetector; }
    }

    public String Publisher
    {
        get { return "Example Vendor, LLC"; }
    }

    public void Initialize(IPluginHost host)
    {
        host.RegisterExternalEvent(typeof(FaceDetectedEvent));

        PluginHostBootstrap.CaptureHostFactory(host);
    }
}

public static class PluginHostBootstrap
{
    private static IPluginHostFactory myFabric;
    public static IPluginHostFactory HostFactory
    {
        get { return myFabric; }
        private set { myFabric = value; }
    }

    public static void CaptureHostFactory(IPluginHost host)
    {
        HostFactory = host.CreatePluginHostFabric();
    }
}
