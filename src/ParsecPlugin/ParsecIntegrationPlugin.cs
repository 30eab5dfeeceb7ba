using System;
using Gardalor;
using ParsecPlugin.EventReceiving;
using Gardalor.ExternalSystemSync;
using ParsecPlugin.Settings.ChannelSpecificSettings;
using ParsecPlugin.Settings.GeneralSettings;
using ParsecPlugin.FaceSync.Settings;
using ParsecPlugin.Onvif;

namespace ParsecPlugin
{
    [Gardalor.PluginGUILocalizedName( "Plugins.Integration.Parsec.PluginName")]
    [Gardalor.PluginHasSettings]
    public class ParsecIntegrationPlugin : IPlugin
    {
        #region Implementation of IPlugin

        /// <summary>
        /// The host identifies the plugin by this value, so it must stay fixed across builds.
        /// </summary>
        private readonly Guid _id = new Guid("6AB4F08D-F8CF-4ABD-96CB-29FD3B1A648E");
        private readonly string _name = "Parsec integration plugin";
        private readonly string _copywriting = string.Empty;

        /// <summary>
        /// Gets the unique identifier of the plugin.
        /// Can not be null.
        /// </summary>
        public Guid Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Gets the name of the plugin.
        /// Can not be null or empty.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets the copywriting of the plugin.
        /// Can not be null.
        /// </summary>
        public string Copywriting
        {
            get { return _copywriting; }
        }

        /// <summary>
        /// Initializes the plugin.
        /// </summary>
        /// <param name="host">Host services.</param>
        public void Initialize(IPluginHost host)
        {
            // The event type and its processor are registered before the external system, so the
            // system's face provider and settings control can rely on both being known.
            host.RegisterExternalEvent(typeof(ParsecEvent));
            host.RegisterEventProcessor(typeof(ParsecEventProcessor));
            host.RegisterExternalSystem(
                ParsecSettings.Id,
                "Parsec");
            // The face provider factory and the settings control factory share one converter taken
            // from the host.
            var converter = host.GetJsonConverter();
            var factory = new OnvifExternalFaceProviderFactory(converter);
            host.RegisterExternalFaceProviderFactory(ParsecSettings.Id, factory);
            var settingsControlFactory = new ParsecConnectionSettingsViewFactory(converter);
            host.RegisterExternalSystemSettingsControlFactory(ParsecSettings.Id, settingsControlFactory);

            // Logging is set up last, so nothing earlier in this method may log through Log.
            ParsecLogger.Initialize(host.GetLogManager());
        }

        #endregion
    }
}
