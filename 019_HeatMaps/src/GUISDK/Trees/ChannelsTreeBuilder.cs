using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;

namespace GUISDK.Trees
{
    /// <summary>A channel's node in a report's channel tree (ChannelsTreeBuilder): the channel it stands for.</summary>
    public class ChannelsTreeNodeChannel : TreeViewModel
    {
        public ChannelsTreeNodeChannel(IChannelDescription description)
            : base(description.Name)
        {
            Description = description;
        }

        public IChannelDescription Description { get; }
    }

    /// <summary>
    /// Fills a report's channel tree (ExtendedTree) with the configuration's groups and the given channels, each a
    /// checkable node under its group; a check changing makes the tree tell its checked channel nodes.
    /// </summary>
    public class ChannelsTreeBuilder : IDisposable
    {
        private readonly List<ChannelsTreeNodeChannel> _channels = new List<ChannelsTreeNodeChannel>();
        private ExtendedTree _tree;

        /// <summary>
        /// Builds the tree anew: the groups below root, each with its channels among channelIds; hideEmptyGroups leaves
        /// out the groups with none of them.
        /// </summary>
        public void BuildChannelsTree(ExtendedTree tree, ISecObjectDescription root, IEnumerable<Guid> channelIds, bool hideEmptyGroups)
        {
            Dispose();
            _tree = tree;
            tree.ReCreateRootCollection();
            var shown = new HashSet<Guid>(channelIds ?? Enumerable.Empty<Guid>());
            if (root != null)
                AddObject(tree.GetRoot(), root, shown, hideEmptyGroups);
        }

        public void Dispose()
        {
            foreach (var channel in _channels)
                channel.SelectionChanged -= OnChannelSelectionChanged;
            _channels.Clear();
        }

        private bool AddObject(TreeViewModel parent, ISecObjectDescription obj, HashSet<Guid> shown, bool hideEmptyGroups)
        {
            var any = false;
            foreach (var child in obj.ChildObject ?? Enumerable.Empty<ISecObjectDescription>())
            {
                var group = new TreeViewModel((child as ISecObjectOrChanelDescription)?.Name);
                if (AddObject(group, child, shown, hideEmptyGroups) || !hideEmptyGroups)
                {
                    parent.Children.Add(group);
                    any = true;
                }
            }
            foreach (var channel in (obj.Channels ?? Enumerable.Empty<IChannelDescription>()).Where(c => shown.Contains(c.Id)))
            {
                var node = new ChannelsTreeNodeChannel(channel);
                node.SelectionChanged += OnChannelSelectionChanged;
                _channels.Add(node);
                parent.Children.Add(node);
                any = true;
            }
            return any;
        }

        private void OnChannelSelectionChanged(TreeViewModel node, bool isChecked)
        {
            _tree?.RaiseCheckedStateChanged(_channels.Where(c => c.IsChecked == true).Cast<TreeViewModel>().ToList());
        }
    }
}
