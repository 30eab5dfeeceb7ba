/*
 * Static helpers that turn the checked state of a CheckableChannelTreeBuilder into camera view
 * models, their Ids, or a display string. GetCheckedChannelsIds and the zone editor build on
 * GetCheckedChannels, which drops checked items that are not cameras, such as folders.
 */
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using GUISDK;

namespace PeopleCounting.Client.GUI.Configurator
{
    internal static class ChannelsTreeExtension
    {
        public static IEnumerable<CheckableChannelTreeViewModel> GetCheckedChannels(CheckableChannelTreeBuilder channelsTreeBuilder)
        {
            var checkedCameras = channelsTreeBuilder.GetCheckedChannels(null);
            var checkedCamerasWithoutFolder = checkedCameras.Where(checkedItem => checkedItem.TreeItemType == TreeItemType.Camera);
            return checkedCamerasWithoutFolder;
        }

        public static string GetCamerasString(IEnumerable<ISecObjectOrChanelDescription> cameras)
        {
            // Names are joined with a comma and a space, for example "Gate, Hall"; an empty
            // sequence gives an empty string.
            string camerasString = string.Join(", ", cameras.Select(c => c.Name));
            return camerasString;
        }


        public static List<System.Guid> GetCheckedChannelsIds(CheckableChannelTreeBuilder channelsTreeBuilder)
        {
            var checkedChannel = GetCheckedChannels(channelsTreeBuilder);
            var result = checkedChannel.Select(checkedItem => checkedItem.Description.Id).ToList();
            return result;
        }
    }
}
