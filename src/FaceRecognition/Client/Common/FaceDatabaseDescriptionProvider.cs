using System;
using System.Collections.Generic;
using System.Linq;
using FaceRecognition.Settings;
using Gardalor;

namespace FaceRecognition.Client.Common
{
    /// <summary>The face database a face analyst's channel uses, read from the plug-in's settings in the configuration.</summary>
    internal class FaceDatabaseDescriptionProvider
    {
        private readonly IPluginsConfigReader _pluginsConfigReader;
        private readonly IPluginClientToolSet _pluginClientToolSet;

        public FaceDatabaseDescriptionProvider(IPluginClientToolSet pluginClientToolSet)
        {
            _pluginClientToolSet = pluginClientToolSet;
            _pluginsConfigReader = pluginClientToolSet.ConfigReader;
        }

        /// <summary>
        /// A dedicated database server is named by its address, else the database is the system's own (no address);
        /// the channel's database id names the database there.
        /// </summary>
        public FaceDatabaseDescription GetDescription(Guid analystId, Guid channelId)
        {
            var settings = _pluginsConfigReader.GetFullPluginSettingsForChannel(analystId, channelId);
            var generalSettings = settings.generalSettings as GeneralSettings;
            var channelSettings = settings.channelSpecificSettings as IFaceRecognitionChannelSettings;
            var host = generalSettings != null && generalSettings.IsDedicated ? generalSettings.IpAddress?.Trim() : null;
            return new FaceDatabaseDescription(analystId, channelId, host, channelSettings?.DbId);
        }

        /// <summary>The databases of all channels with the analyst, each once.</summary>
        public IReadOnlyCollection<FaceDatabaseDescription> GetAllDescriptions(Guid analystId)
        {
            return ClientFaceUtils.GetFaceAnalystChannels(_pluginClientToolSet, analystId)
                .Select(channelId => GetDescription(analystId, channelId))
                .Distinct()
                .ToList()
                .AsReadOnly();
        }
    }
}
