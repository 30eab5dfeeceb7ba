/*
 * Builds a PluginsConfiguration that lists each analyst plugin id available on any enabled
 * SecChannel, one PluginInfo per id. Construct never throws: a failure while reading the channel
 * config or querying plugins is logged, and the caller still receives a configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Config;
using MessengerBotIntegration.SmartAssistant.Types;

public static class PluginsConfigurationFactory {
    public static PluginsConfiguration Construct(CommonConfig commonConfig) {
        // Starts with an empty list so a failed query returns an empty collection, never a null
        // one.
        var pluginsConfiguration = new PluginsConfiguration {
			PluginsConfigurationsCollection = new List<PluginInfo>()
		};
        try {
            // The query is materialized here: Where, SelectMany and Distinct run inside
            // this try block, so exceptions raised by them are caught below.
            var currentPlugins = commonConfig
                .ChannelsConfig
                .SecChannels
                .Where(x => !x.IsDisabled)
                .SelectMany(x => x.GetAvailableAnalystPlugins(x.Id))
                .Distinct()
                .Select(x => new PluginInfo { Id = x })
                .ToList();
            // Assigned only after ToList succeeds, so a query that throws part way leaves the
            // empty list in place.
            pluginsConfiguration.PluginsConfigurationsCollection = currentPlugins;
        } catch (Exception e) {
            SmartAssistantLoggers.ServiceLogger.LogException(
                e,
                "Не удалось сконструировать конфигурацию плагинов. (FBC35DED-F3AE-42A9-9D67-6FB48CAC6A11)"
            );
        }
        return pluginsConfiguration;
    }
}
