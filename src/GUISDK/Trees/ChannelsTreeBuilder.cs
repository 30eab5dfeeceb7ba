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

    /// <summary>A node a report puts under a channel's node (BuildContentForChannelNode): what it stands for, e.g. a zone.</summary>
    public class ChannelsTreeNode : TreeViewModel
    {
        public ChannelsTreeNode(object baseDescription)
        {
            BaseDescription = baseDescription;
        }

        public object BaseDescription { get; }
    }

    /// <summary>
    /// Fills a report's channel tree (ExtendedTree) with the configuration's groups and the given channels, each a
    /// checkable node under its group; a check changing makes the tree tell its checked channel nodes.
    /// </summary>
    public class ChannelsTreeBuilder : IDisposable
    {
        private readonly List<ChannelsTreeNodeChannel> _channels = new List<ChannelsTreeNodeChannel>();
        private readonly List<ChannelsTreeNode> _contents = new List<ChannelsTreeNode>();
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

        /// <summary>
        /// Puts under each channel's node the nodes create makes for it; from then on a check changing makes the tree
        /// tell its checked content nodes instead of its channels.
        /// </summary>
        public void BuildContentForChannelNode(Func<ChannelsTreeNodeChannel, IEnumerable<ChannelsTreeNode>> create)
        {
            foreach (var channel in _channels)
            {
                foreach (var node in create(channel) ?? Enumerable.Empty<ChannelsTreeNode>())
                {
                    node.SelectionChanged += OnChannelSelectionChanged;
                    _contents.Add(node);
                    channel.Children.Add(node);
                }
            }
        }

        /// <summary>Checks the channels' nodes whose channel is among channelIds and unchecks the others.</summary>
        public void SetCheckedChannelsByGuid(IEnumerable<Guid> channelIds)
        {
            var ids = new HashSet<Guid>(channelIds ?? Enumerable.Empty<Guid>());
            foreach (var channel in _channels)
                channel.IsChecked = ids.Contains(channel.Description.Id);
        }

        public void Dispose()
        {
            foreach (var channel in _channels)
                channel.SelectionChanged -= OnChannelSelectionChanged;
            foreach (var node in _contents)
                node.SelectionChanged -= OnChannelSelectionChanged;
            _channels.Clear();
            _contents.Clear();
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
            var nodes = _contents.Count > 0 ? _contents.Cast<TreeViewModel>() : _channels;
            _tree?.RaiseCheckedStateChanged(nodes.Where(c => c.IsChecked == true).ToList());
        }
    }
}
