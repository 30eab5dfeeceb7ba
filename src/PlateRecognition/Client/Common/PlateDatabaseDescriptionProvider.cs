/*
 * Builds PlateDatabaseDescription records (an affected server or system id, a channel id and a
 * display name) from the plugin configuration. GetDescription resolves the channel's plugin and
 * casts its settings to the AutoVPRSPlugin general and channel settings types. It then looks up
 * the server and system names and composes the name. GetAllDescriptions runs that for the channels
 * of two analyst plugin ids and merges the results.
 */
using Gardalor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PlateRecognition.Client.Common
{
    internal class PlateDatabaseDescriptionProvider
    {
        private readonly IPluginsConfigReader _pluginsConfigReader;

        public PlateDatabaseDescriptionProvider(IPluginClientToolSet pluginClientToolSet)
        {
            _pluginsConfigReader = pluginClientToolSet.ConfigReader;
        }

        public PlateDatabaseDescription GetDescription(Guid channelId)
        {
            var pluginId = CarUtils.GetPluginIdByChannel(_pluginsConfigReader.RootSecObjectDescription, channelId);
            var settings = _pluginsConfigReader.GetFullPluginSettingsForChannel(pluginId, channelId);
	        // Direct casts throw InvalidCastException if the configured settings are of another
	        // type.
	        var generalSettings = (AutoVPRSPlugin.GeneralSettings) settings.generalSettings;
	        var channelSettings = (AutoVPRSPlugin.ChannelSettings) settings.channelSpecificSettings;

            var serverId = _pluginsConfigReader.GetServerIdByChannel(channelId);
            var serverName = _pluginsConfigReader.GetServerName(serverId);
            var systemId = _pluginsConfigReader.GetSystemIdByServer(serverId);
            var systemName = _pluginsConfigReader.GetSystemName(systemId);

	        var dbName = channelSettings.DbId;

	        // A dedicated plugin is described by its system, so the server id and name are left
	        // out. For example, with system "S1", server "Srv2" and db "Plates", a non-dedicated
	        // plugin gives "S1 - Srv2 - Plates" and a dedicated one gives "S1 - Plates". An empty
	        // DbId drops the last part.
	        var affectedServerId = generalSettings.IsDedicated ? systemId : serverId;
	        var nameFormat = $"{systemName}";
            
	        if (!generalSettings.IsDedicated)
	        {
                nameFormat += $" - {serverName}";
            }
            if (!string.IsNullOrEmpty(dbName))
	        {
                nameFormat += $" - {dbName}";
            }

	        return new PlateDatabaseDescription(
                affectedServerId,
                channelId,
                nameFormat);
        }

        public IReadOnlyCollection<PlateDatabaseDescription> GetAllDescriptions()
        {
            var pluginOldChannels = CarUtils.GetPluginChannels(_pluginsConfigReader.RootSecObjectDescription, CarUtils.AnalystVitId);
            var pluginNewChannels = CarUtils.GetPluginChannels(_pluginsConfigReader.RootSecObjectDescription, CarUtils.AnalystLannoNiaId);
            var vitDescriptions = pluginOldChannels.Select(ch => GetDescription(ch));
            var lannoNiaDescription = pluginNewChannels.Select(ch => GetDescription(ch));
            // Union drops descriptions that are equal under PlateDatabaseDescription's own
            // equality. ToList forces GetDescription to run for every channel now, so any lookup
            // or cast exception surfaces from this call.
            var result = vitDescriptions.Union(lannoNiaDescription).Distinct().ToList().AsReadOnly();

            return result;
        }
    }
}
