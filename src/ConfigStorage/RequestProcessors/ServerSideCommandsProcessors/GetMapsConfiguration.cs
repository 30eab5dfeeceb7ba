/*
 * Lists the maps in the common configuration as serializable MapInfo records, each carrying only
 * the map's Id and Name.
 */
using System.Linq;
using Gardalor.Config;
using System;
using ConfigStorage.RequestProcessors.ServerSideCommandsProcessors;

namespace ConfigStorage.RequestProcessors.ServerSideCommandsProcessors
{
    [Serializable]
    public class MapInfo
    {
        public Guid Id;
        public string Name;
    }
}

public class MapListProcessor : ClientCommandProcessorBase
{
    public MapListProcessor(ICommonConfigReader commonConfigReader)
        : base(commonConfigReader)
    {
    }

    protected override object ExecuteCommand(IChannelCommandHost execContext)
    {
        // Reads the config on every call and builds the result with ToList, so an empty map set
        // gives an empty list rather than null.
        return CommonConfigReader.GetCommonConfig().SecMaps.Select(map => new MapInfo {Id = map.Id, Name = map.Name}).ToList();
    }
}
