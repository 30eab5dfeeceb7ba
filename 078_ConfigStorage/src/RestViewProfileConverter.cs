/*
 * Converts a view profile (a SecMap in CommonConfig) to its REST form and writes a REST profile
 * back into the config. Reading finds the map by id and lists every channel whose bindings contain
 * it, together with its grid index. Writing fills in a default name and grid type, creates or
 * updates the SecMap, then rebinds each configured channel named in the request at its grid index,
 * after checking that index against the grid's capacity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gardalor.Config;
using static Localization.Strings.Configurator;

internal class RestViewProfileConverter
{
    public ConfigStorage.Rest.Configure.Objects.System.RestViewProfile ToRestViewProfile(CommonConfig config, Guid secMapId)
    {
        // An unknown id is reported as not found rather than as an empty profile.
        var secMap = config.SecMaps.FirstOrDefault(map => map.Id == secMapId);

        if (secMap == null)
        {
            throw new Gardalor.Rest.Exceptions.RestNotFoundException();
        }

        var channelPositions = new List<ConfigStorage.Rest.Configure.Objects.System.RestViewProfileItem>();

        // Each channel whose bindings contain the map becomes one item; channels not on this map
        // are left out.
        foreach (var bindings in config.ChannelsBindings)
        {
            if (bindings.Value.MapContainsSecMap(secMap))
            {
                int index = bindings.Value.MapIndexBySecMap(secMap);
                var channelPosition = new ConfigStorage.Rest.Configure.Objects.System.RestViewProfileItem
                {
                    GridIndex = index,
                    ChannelId = bindings.Key
                };

                channelPositions.Add(channelPosition);
            }
        }

        return new ConfigStorage.Rest.Configure.Objects.System.RestViewProfile
        {
            Id = secMap.Id,
            Name = secMap.Name,
            GridType = secMap.GridType,
            ChannelsPositions = channelPositions,
        };
    }

    public void ModifyConfig(CommonConfig config, ConfigStorage.Rest.Configure.Objects.System.RestViewProfile restViewProfile)
    {
        // The default name is written into the incoming REST object too, so later steps see it.
        if (string.IsNullOrEmpty(restViewProfile.Name))
        {
            restViewProfile.Name = GenerateNewViewProfileName(config);
        }

        if (restViewProfile.GridType == GridTypes.Unknown)
        {
            // An Unknown grid type falls back to Grid3x3 before capacity is computed.
            restViewProfile.GridType = GridTypes.Grid3x3;
        }

        // The map is created or updated before positions are checked, so an invalid GridIndex
        // throws after the name, grid type and any earlier channel bindings have already changed.
        var secMap = CreateOrUpdateSecMap(config, restViewProfile);

        // Valid indexes run from 0 to capacity minus 1; with a capacity of 9, index 9 is rejected.
        int maxIndex = GridTypesHelper.TypeCapacity(restViewProfile.GridType);

        foreach (var bindings in config.ChannelsBindings)
        {
            // Positions for channels not in ChannelsBindings are ignored, channels missing from
            // the request keep their current binding, and with duplicate entries the first one
            // wins.
            var channelPosition = restViewProfile.ChannelsPositions.FirstOrDefault(a => a.ChannelId == bindings.Key);
            if (channelPosition != null)
            {
                if (channelPosition.GridIndex < 0 || channelPosition.GridIndex >= maxIndex)
                {
                    throw new Gardalor.Rest.Exceptions.RestParsingException(
                        $"value of {nameof(ConfigStorage.Rest.Configure.Objects.System.RestViewProfileItem.GridIndex)} is incorrect" +
                        $", because GridIndex for Grid ({restViewProfile.GridType}) should be in interval from 0 to {maxIndex - 1}");
                }

                // Removes the channel's existing placement on this map before adding it at the
                // requested index.
                bindings.Value.MapRemoveSecMap(secMap);
                bindings.Value.MapAdd(secMap, channelPosition.GridIndex);
            }
        }
    }

    private SecMap CreateOrUpdateSecMap(CommonConfig config, ConfigStorage.Rest.Configure.Objects.System.RestViewProfile restViewProfile)
    {
        // An empty Id is rejected; any other unknown Id creates a new map with that Id.
        if (restViewProfile.Id == Guid.Empty)
        {
            throw new Gardalor.Rest.Exceptions.RestParsingException($"value of {nameof(ConfigStorage.Rest.Configure.Objects.System.RestViewProfile.Id)} is empty");
        }

        var secMap = config.SecMaps.FirstOrDefault(map => map.Id == restViewProfile.Id);

        if (secMap == null)
        {
            secMap = new SecMap { Id = restViewProfile.Id };
            config.AddMap(secMap);
        }

        secMap.Name = restViewProfile.Name;
        secMap.GridType = restViewProfile.GridType;
        return secMap;
    }

    private static string GenerateNewViewProfileName(CommonConfig config)
    {
        // Appends the current map count plus one to the localized default name; with 2 maps the
        // suffix is 3.
        return $"{MapsConfigEditor.NewProfileDefaultName} {config.SecMapsCount + 1}";
    }
}
