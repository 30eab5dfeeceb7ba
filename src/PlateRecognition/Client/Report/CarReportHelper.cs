/*
 * Fills a tabbed channel tree with the archive-enabled channels under the root security object and
 * reads the user's choice back as a strict selection of ids. InitChannelsTree must run before
 * GrubChannels, because it stores the tree that GrubChannels reads. Dispose releases only the
 * builder, not the tree passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using GUISDK;
using GUISDK.Trees;

namespace PlateRecognition.Client.Report
{
    internal class CarReportHelper : IDisposable
    {
        public readonly ChannelsTreeBuilder ChannelsTreeBuilder;
        private ExtendedTabedTree _channelsTree;

        private readonly IPluginClientToolSet _pluginToolSet;

        public CarReportHelper(IPluginClientToolSet pluginToolSet)
        {
            _pluginToolSet = pluginToolSet;

            ChannelsTreeBuilder = new ChannelsTreeBuilder();
        }

        public void Dispose()
        {
            ChannelsTreeBuilder.Dispose();
        }
		
		public void InitChannelsTree(ExtendedTabedTree channelsTree)
        {
            _channelsTree = channelsTree;
			
			var rootSecObjectDescription = _pluginToolSet.ConfigReader.RootSecObjectDescription;
            // Only channels with archiving enabled are offered, by id.
            var allChannels = rootSecObjectDescription.GetAllChildrenChannelDescriptions().Where(description => description.ArchiveEnabled).Select(description => description.Id).ToList();
            ChannelsTreeBuilder.BuildChannelsTree(channelsTree, rootSecObjectDescription,  allChannels, true);
        }
		
		public SelectedItemsStrict<Guid> GrubChannels()
        {
            var channelsTreeViewModels = _channelsTree.BindableTreeViewResult;

            var checkedChannelsIdList = new List<Guid>();
            foreach (var checkedElement in channelsTreeViewModels)
            {
                // Only channel nodes contribute ids; other node types in the result are skipped.
                if (checkedElement is ChannelsTreeNodeChannel)
                {
                    var channelsTreeChannel = checkedElement as ChannelsTreeNodeChannel;
                    checkedChannelsIdList.Add(channelsTreeChannel.Description.Id);
                }
            }

            // The additional checkbox adds the system event id, so system events are selected
            // alongside the chosen channels.
            if(_channelsTree.AdditionalCheckBoxIsActive) checkedChannelsIdList.Add(CoreEvent.SystemEventId);
            
            return SelectedItemsStrict<Guid>.CreateStrictSelective(checkedChannelsIdList);
        }
    }
}
