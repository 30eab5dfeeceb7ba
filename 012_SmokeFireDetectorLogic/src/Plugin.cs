/*
 * Supplies the smoke and fire detector plugin to the host: a fixed id, a localized name and a
 * provider name, and on initialization it stores the host's app info statically and registers four
 * external event types.
 */
using System;
using System.Runtime.InteropServices;

using Gardalor;

using SmokeFireDetectorLogic;

[GuidAttribute("F41B3543-2738-4D8B-9FCE-E2399A7E9220")]
public class SmokeFireDetectorPlugin: IPlugin
{
	public Guid Id
	{
		get
		{
			// Same GUID as the class's GuidAttribute.
			return new Guid("F41B3543-2738-4D8B-9FCE-E2399A7E9220");
		}
	}

    public string Name
    {
        get
        {
            return Localization.Strings.Plugins.SmokeFireDetector.PluginName + ". Common.";
        }
    }

    public string ProviderName { get { return "Brirarel"; } }

	public void Initialize(IPluginHost host)
	{
		PluginHostContext.AppInfo = host.GetAppInfo();
		host.RegisterExternalEvent(typeof(SmokeAlarmEvent));
		host.RegisterExternalEvent(typeof(SmokeVisualisatorEvent));
		host.RegisterExternalEvent(typeof(FireAlarmEvent));
		host.RegisterExternalEvent(typeof(FireVisualisatorEvent));
	}
}

public static class PluginHostContext
{
	/// <summary>
	/// Stays null until Initialize assigns it.
	/// </summary>
	public static IPluginAppInfo AppInfo;
}
