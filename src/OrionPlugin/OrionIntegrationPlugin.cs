/*
 * Registers the Orion integration with the plugin host: two event types, an event processor, the
 * external system id, and its face provider and settings control factories, then takes a logger.
 */
namespace OrionPlugin
{
    using System;

    using Gardalor;

    using FaceSync.Remote;
    using FaceSync.Settings;

    using GUISDK.ExternalSystemSync;
    using GUISDK.ExternalSystemSync.FaceSynchronization;

    [PluginHasSettings]
    [PluginGUILocalizedName("Plugins.Integration.Orion.OrionIntegration")]
    internal class OrionIntegrationPlugin : IPlugin
    {
        /// <summary>
        /// Stays null until Initialize sets it as its last step, so code run during the
        /// registrations above cannot log through it.
        /// </summary>
        public static IMcLogger Logger { get; private set; }

        #region IPlugin Members

        /// <inheritdoc />
        public Guid Id => new Guid("66C74091-1816-415F-AFCD-326A639A960A");

        public string Name => string.Empty;

        public string Description => string.Empty;

        public void Initialize(IPluginHost host)
        {
            host.RegisterExternalEvent(typeof (OrionEvent));
            host.RegisterExternalEvent(typeof (OrionDoorOpenedEvent));
            host.RegisterEventProcessor(typeof (OrionEventProcessor));

            host.RegisterExternalSystem(OrionSettings.SynchronizationId, "Orion Pro");

            // One converter instance from the host is shared by both factories, and both factories
            // are registered under the same synchronization id.
            var jsonConverter = host.GetJsonConverter();
            var faceProviderFactory = new OrionFaceProviderFactory(jsonConverter);
            host.RegisterExternalFaceProviderFactory(OrionSettings.SynchronizationId, faceProviderFactory);
            var settingsControlFactory = new OrionSettingsControlFactory(jsonConverter);
            host.RegisterExternalSystemSettingsControlFactory(OrionSettings.SynchronizationId, settingsControlFactory);
            
            Logger = host.GetLogManager().GetLogger("OrionPluginInfo");
        }
        #endregion
    }
}
