/*
 * Copies services from the plugin host into static properties and registers this plugin's event
 * types with that host. When the host calls Initialize, Bind stores app info, a logger named
 * "MaskDetection" and a host factory, which other code then reads through PluginServices. Until
 * Bind runs, those properties stay null.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using MaskDetection.Common;
using MaskDetection.Common.Events;
public static class PluginServices
{
	private static IPluginAppInfo appInfo;

	private static IMcLogger logger;

	private static IPluginHostFactory hostFactory;

	public static IPluginAppInfo AppInfo
	{
		get
		{
			return appInfo;
		}
		private set
		{
			appInfo = value;
		}
	}

	public static IMcLogger Logger
	{
		get
		{
			return logger;
		}
		private set
		{
			logger = value;
		}
	}

	public static IPluginHostFactory HostFactory
	{
		get
		{
			return hostFactory;
		}
		private set
		{
			hostFactory = value;
		}
	}

	/// <summary>
	/// Each call overwrites all three properties, so the most recently bound host wins.
	/// </summary>
	public static void Bind(IPluginHost host)
	{
		AppInfo = host.GetAppInfo();
		Logger = host.GetLogManager().GetLogger("MaskDetection");
		HostFactory = host.CreatePluginHostFabric();
	}
}
[Guid("6BD43794-EB8D-4531-BDA2-1660793BD025")]
internal sealed class MaskDetectionPlugin : IPlugin
{
	/// <summary>
	/// Built anew on each read from the same string as the Guid attribute on the class.
	/// </summary>
	public Guid Id => new Guid("6BD43794-EB8D-4531-BDA2-1660793BD025");

	public string Name => "MaskDetection.Common";

	public string Vendor => "Example Vendor, LLC";

	public void Initialize(IPluginHost host)
	{
		// Bind runs before the registrations, so PluginServices is filled even if a registration
		// throws.
		PluginServices.Bind(host);
		host.RegisterExternalEvent(typeof(MaskDetectionVisualizationEvent));
		host.RegisterExternalEvent(typeof(MaskDetectionAlertEvent));
		host.RegisterExternalEvent(typeof(ModuleNotInstalled));
		host.RegisterExternalEvent(typeof(NnEngineNotInitializedEvent));
		host.RegisterExternalEvent(typeof(MaskDetectionDebugTrajEvent));
		host.RegisterExternalEvent(typeof(FpsEvent));
	}
}
