/*
 * Identifies the shared part of the plate-recognition plugin to the host. In Initialize, it stores
 * the host's logger, app info and localization manager in static fields used by the other code,
 * such as the logger that export errors go to. It then registers the plate event, the barrier
 * command and barrier state events, and two barrier actions.
 */
#region

using System;
using System.Runtime.InteropServices;
using Gardalor;
using AutoVPRSPlugin;
using PlateRecognition.Common.Export;
using Localization;

#endregion

namespace PlateRecognition.Common
{
    [Guid("AC0F04F7-218C-420A-A777-F45BAD8506A8")]
    public class PluginDefinition : IPlugin
    {
        public Guid Id
        {
            // Returns the same value as the class's Guid attribute, so both identify the plugin
            // alike.
            get { return new Guid("AC0F04F7-218C-420A-A777-F45BAD8506A8"); }
        }

        public string Name
        {
            // The localized plugin name with a suffix marking this common part.
            get { return Strings.AutoVPRSPlugin.Name + ". Common."; }
        }

        public string Manufacturer
        {
            get { return "Macroscop"; }
        }

        public void Initialize(IPluginHost host)
        {
            // The logger is set first, so code that logs through PlateRecognitionCommon.Logger
            // needs Initialize to have run.
            PlateRecognitionCommon.Logger = host.GetLogManager().GetLogger("AutoVPRS");
            PlateRecognitionCommon.AppInfo = host.GetAppInfo();
            LocalizationManager.LocManager = host.GetLocalizationManager();

            host.RegisterExternalEvent(typeof(PlateRecognizedEvent));
            host.RegisterExternalEvent(typeof(CmdUpBarrierEvent));
            host.RegisterExternalEvent(typeof(CmdDownBarrierEvent));
            host.RegisterExternalEvent(typeof(SignBarrierOpenedEvent));
            host.RegisterExternalEvent(typeof(SignBarrierClosedEvent));
            host.RegisterExternalAction(typeof(SetMcAutoBarrierClosedExternalAction));
            host.RegisterExternalAction(typeof(SetMcAutoBarrierOpenedExternalAction));

        }
    }

}
