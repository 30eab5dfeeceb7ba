/*
 * Projects every configured map to a MapInfo with its id and name, in config order.
 */
using System.Linq;
using ConfigStorage.RequestProcessors.ServerSideCommandsProcessors;

public class MapListProcessor : ServerCommandProcessorBase
{
	public override object Execute()
	{
		return CommonConfig.SecMaps.Select(map => new MapInfo
			{
				GuiId = map.Id,
				GuiName = map.Name,
			}).ToList();
	}
}
