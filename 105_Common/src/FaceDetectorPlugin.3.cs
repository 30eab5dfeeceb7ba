/*
 * Gives the host the plugin's fixed identity, and on Initialize stores the host's app info, log
 * manager and factory in static holders and registers the face-detected event type. The static
 * properties are null until the host calls Initialize.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Localization;

public static class PluginLogging
{
    public static IPluginAppInfo AppInfo { get; private set; }
    public static IMcLogMgr LogManager { get; private set; }

    public static void Initialize(IPluginHost host)
    {
        AppInfo = host.GetAppInfo();
        LogManager = host.GetLogManager();
    }
}

[Guid("A8961185-C0D5-4C74-BCF3-0596E4F3DAEF")]
internal sealed class FaceDetectorPlugin : IPlugin
{
    public Guid Id
    {
        // Matches the Guid attribute on the class, so the two values must change together.
        get { return new Guid("A8961185-C0D5-4C74-BCF3-0596E4F3DAEF"); }
    }

    public string Name
    {
        get { return Localization.Strings.Configurator.ChannelTab.FaceDetector; }
    }

    public string Vendor
    {
        get { return "Example Vendor Co."; }
    }

    public void Initialize(IPluginHost host)
    {
        PluginLogging.Initialize(host);
        host.RegisterExternalEvent(typeof (FaceDetectedEvent));
        PluginHostFactoryHolder.Initialize(host);
    }
}
