/*
 * Builds a checkable channel tree for the receipts filter and reports which channels are checked.
 * The constructor fills the tree with qualifying channels under the root security object, expands
 * it and pre-checks them. After that, GetCheckedChannelIds returns the user's current selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using GUISDK;

internal class ChannelFilterTreeController
{
    private readonly CheckableChannelTreeBuilder _channelsTreeBuilder = new ();

    public ChannelFilterTreeController(IPluginsConfigReader pluginsConfigReader, IExtendedTree channelsExtendedTree)
    {
        var processorId = new Guid("87054AD1-6EC0-4CD0-8DBC-FDF8D9D29B8C");
        // A channel qualifies only if it is enabled and lists processorId among its attached event
        // processors.
        var channelGuids =
            (from channelDescription in pluginsConfigReader.GetChannels()
                where channelDescription.IsDisabled == false &&
                      channelDescription.AttachedEventProcessors.Contains(processorId)
                select channelDescription.Id).ToList();
        var rootSecurityObjectDescription = pluginsConfigReader.RootSecObjectDescription;

        _channelsTreeBuilder.BuildChannelsTree(channelsExtendedTree, rootSecurityObjectDescription, channelGuids, true);
        _channelsTreeBuilder.ExpandAllTree(true);
        // Every qualifying channel starts checked, so by default the filter covers all of them.
        _channelsTreeBuilder.SetCheckedChannelsByGuid(channelGuids);
    }

    public List<Guid> GetCheckedChannelIds()
    {
        return _channelsTreeBuilder.GetCheckedChannelsGuids();
    }
}
