/*
 * Plugin entry point that the host identifies by the same GUID as in its Guid attribute.
 * Initialize stores the host's two named loggers, application info and localization manager in
 * static holders. It then registers the plate-recognized event and the barrier up and down command
 * event types with the host.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using Gardalor;
using Gardalor.ScheduledReports;
using AutoVPRSPlugin;
using PlateRecognition.Common;

namespace PlateRecognition
{
    [Guid("AC0F04F7-218C-420A-A777-F45BAD8506A8")]
    class PluginDefinition : IPlugin
    {

        public Guid Id => new Guid("AC0F04F7-218C-420A-A777-F45BAD8506A8");
        public String Name => Localization.Strings.AutoVPRSPlugin.Name + ". Common.";
        public String Manufacturer => "Macroscop";

        public void Initialize(IPluginHost host)
        {
           PlateRecognitionCommon.Logger = host.GetLogManager().GetLogger("AutoVPRS");
           PlateRecognitionCommon.ReplicationLogger = host.GetLogManager().GetLogger("PlateDbReplication");
           PlateRecognition.Common.PlateRecognitionCommon.AppInfo = host.GetAppInfo();
           PlateRecognition.Common.LocalizationManager.LocManager = host.GetLocalizationManager();

            host.RegisterExternalEvent(typeof(PlateRecognizedEvent));
            host.RegisterExternalEvent(typeof(CmdUpBarrierEvent));
            host.RegisterExternalEvent(typeof(CmdDownBarrierEvent));
        }
    }
}
