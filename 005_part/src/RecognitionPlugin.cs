using System;
using Gardalor;
using AutoVPRSPlugin;
using Localization;
using Strings = Localization.Strings;
using PlateRecognition;
using PlateRecognition.Common;

[System.Runtime.InteropServices.GuidAttribute("451AE99F-BD64-444F-BC1C-B74F91093760")]
internal class RecognitionPlugin : IPlugin
{
    public Guid Id
    {
        get
        {
            return new Guid("451AE99F-BD64-444F-BC1C-B74F91093760");
        }
    }

    public string Name
    {
        get
        {
            return Strings.AutoVPRSPlugin.Name + ". " + Strings.AutoVPRSPlugin.LannoniaPluginName + ".";
        }
    }

    public string Vendor
    {
        get
        {
            return "Macroscop";
        }
    }


    public void Initialize(IPluginHost host)
    {
	    // The logger and app info are set before the engine is loaded, because the loader logs
	    // through this logger.
	    PlateRecognitionCommon.Logger = host.GetLogManager().GetLogger("AutoVPRS");
	    PlateRecognitionCommon.AppInfo = host.GetAppInfo();
		
        // The analyst is registered only when the engine libraries loaded; otherwise the plugin
        // offers no analyst.
        if (EngineLoader.LoadEngineAssemblies())
        {
            host.RegisterAnalyst(typeof(PlateRecognitionAnalyst));
		}
	}
}
