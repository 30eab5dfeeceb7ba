/*
 * Helpers over a checkable channel tree: they keep only the checked items of the camera type, turn
 * those items into a list of ids, and join camera names into one comma-separated string for
 * headers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GUISDK;

namespace FaceRecognition.Client.Configurator
{
    static class ChannelsTreeExtension
    {
        public static IEnumerable<CheckableChannelTreeViewModel> GetCheckedChannels(CheckableChannelTreeBuilder channelsTreeBuilder)
        {
            // Other tree item types are dropped even when checked, so only cameras reach the id
            // lists and the header text.
            return channelsTreeBuilder.GetCheckedChannels(null).Where(checkedItem => checkedItem.TreeItemType == TreeItemType.Camera);
        }

        public static string GetCamerasString(IEnumerable<Gardalor.ISecObjectOrChanelDescription> cameras)
        {
            return String.Join(", ", cameras.Select(c => c.Name));
        }

        /// <summary>The same list of a report's channels (the work time report's entry and exit cameras).</summary>
        public static string GetCamerasString(this IEnumerable<Gardalor.IChannelDescription> cameras)
        {
            return String.Join(", ", cameras.Select(c => c.Name));
        }

        public static List<Guid> GetCheckedChannelsIds(CheckableChannelTreeBuilder channelsTreeBuilder)
        {
            return GetCheckedChannels(channelsTreeBuilder).Select(checkedItem => checkedItem.Description.Id).ToList();
        }
    }
}
