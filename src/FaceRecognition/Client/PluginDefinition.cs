/*
 * Plugin entry point for the host, implemented through IPlugin. It exposes a fixed Id, a localized
 * name and a manufacturer string. Initialize first stores a shared logger and the host's JSON
 * converter in static fields. It then registers one visualizer, two database menu buttons and
 * three analyst client types.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FaceRecognition.Client.Common;
using FaceRecognition.Client.Configurator.Complete;
using FaceRecognition.Client.Configurator.Light;
using FaceRecognition.Client.Configurator.VisitorStatistics;
using FaceRecognition.Client.FaceDatabase;
using FaceRecognition.Client.Visualizing;
using Gardalor;
using Localization.Strings;

namespace FaceRecognition.Client
{
    using FaceRecognitionPlugin = Localization.Strings.FaceRecognitionPlugin;

    [Guid("3DE8200E-69EA-44A4-999E-8AF56770670A")]
    internal class PluginDefinition : IPlugin
    {
        /// <summary>
        /// Returns the same GUID as the Guid attribute on the class.
        /// </summary>
        public Guid Id => new Guid("3DE8200E-69EA-44A4-999E-8AF56770670A");

        public string Name => FaceRecognitionPlugin.ModuleName;

        public string Manufacturer => "Example Vendor, LLC";

        public void Initialize(IPluginHost host)
        {
            // The logger is created under a name and then fetched by that same name. Both steps
            // must use the same string, or GetLogger does not return the logger just created.
            var dtbLogMgr = host.GetLogManager();
            dtbLogMgr.CreateLogger("FaceRecognition");
            LogManager.LogMgr = dtbLogMgr.GetLogger("FaceRecognition");

            // The static logger and converter are set before any registration, so they are in
            // place when the host creates the registered types.
            FaceRecognition.Client.Common.BuiltInCameraSettingsProvider.JsonConverter = host.GetJsonConverter();

            // One id list scopes the visualizer and both menu buttons, so they apply to the light,
            // complete and visitor-statistics analysts alike.
            var analystIds = new List<Guid> {ClientFaceUtils.LightAnalystId, ClientFaceUtils.CompleteAnalystId, ClientFaceUtils.VisitorStatisticsId};


            host.RegisterRTVisualizer(typeof(FaceVisualizer), analystIds);
            host.RegisterMenuItem(typeof(LightFaceDatabaseToolPanelButton), analystIds);
            host.RegisterMenuItem(typeof(CompleteFaceDatabaseToolPanelButton), analystIds);

            host.RegisterAnalystClient(typeof(LightClient));
            host.RegisterAnalystClient(typeof(CompleteClient));
            host.RegisterAnalystClient(typeof(VisitorStatisticsClient));
        }
    }
}
