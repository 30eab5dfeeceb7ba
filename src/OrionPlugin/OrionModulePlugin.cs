/*
 * Entry point of the plugin. Initialize registers the Orion event types, the rights processor and
 * the Orion external system with the host. It then builds a face-provider factory and a
 * settings-control factory that share one JSON converter, and finally sets the static logger.
 */
using System;
using Gardalor;
using Gardalor.Events;
using Gardalor.ExternalSystemSync;
using Gardalor.RealTimeFrameProviding;
using OrionPlugin;
using OrionPlugin.Configuration;
using OrionPlugin.FaceSync;
using OrionPlugin.FaceSync.Settings;

namespace OrionPlugin
{
    [PluginHasSettings]
    [PluginGUILocalizedName("Plugins.Integration.Orion.OrionIntegration")]
    class OrionModulePlugin : IPlugin
    {
        /// <summary>
        /// Static and set only at the end of Initialize; until then it holds null.
        /// </summary>
        public static IMcLogger MyLogger { get; private set; }

        public Guid Id
        {
            // A new Guid is parsed on each read, but the value is the same every time.
            get { return new Guid("66C74091-1816-415F-AFCD-326A639A960A");}
        }

        public string Name
        {
            get { return string.Empty; }
        }

        public string NativeName {
            get { return string.Empty; }
        }

        public void Initialize(IPluginHost host)
        {
            host.RegisterExternalEvent(typeof(OrionEvent));
            host.RegisterExternalEvent(typeof(OrionDoorOpenedEvent));
            host.RegisterEventProcessor(typeof(OrionRightsProcessor));
            // Both factories below are registered under this same SynchronizationId, which ties
            // them to the external system registered here.
            host.RegisterExternalSystem(OrionSettings.SynchronizationId, "Orion Pro");

            IJsonConverter jsonConverter = host.GetJsonConverter();
            OrionFaceProviderFactory faceProviderFactory = new OrionFaceProviderFactory(jsonConverter);
            host.RegisterExternalFaceProviderFactory(OrionSettings.SynchronizationId, faceProviderFactory);
            OrionSettingsControlFactory synchronizationSettingsControlFactory = new OrionSettingsControlFactory(jsonConverter);
            host.RegisterExternalSystemSettingsControlFactory(OrionSettings.SynchronizationId, synchronizationSettingsControlFactory);
            MyLogger = host.GetLogManager().GetLogger("OrionPluginInfo");
        }

    }
}
