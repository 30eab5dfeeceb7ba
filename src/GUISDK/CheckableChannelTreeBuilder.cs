using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;

namespace GUISDK
{
    /// <summary>A tree control the channel tree builders fill (ExtendedTree).</summary>
    public interface IExtendedTree
    {
        TreeViewModel GetRoot();

        void ReCreateRootCollection();

        void ExpandAllTree(bool isExpanded);
    }

    /// <summary>A node of a checkable channel tree: a group of the configuration or a camera, with what it stands for.</summary>
    public class CheckableChannelTreeViewModel : CheckableTreeViewModel
    {
        public CheckableChannelTreeViewModel(TreeItemType itemType, ISecObjectOrChanelDescription description)
            : base(itemType)
        {
            Description = description;
            Name = description?.Name;
        }

        /// <summary>A node with its first check state (the reports' zone nodes under a channel).</summary>
        public CheckableChannelTreeViewModel(TreeItemType itemType, ISecObjectOrChanelDescription description, bool isChecked)
            : this(itemType, description)
        {
            IsChecked = isChecked;
        }

        public TreeItemType TreeItemType => ItemType;

        public ISecObjectOrChanelDescription Description { get; }
    }

    /// <summary>
    /// Fills a tree control with the configuration's groups and the given cameras (each a checkable node under its group),
    /// keeps their checks and tells when one changes.
    /// </summary>
    public class CheckableChannelTreeBuilder : IDisposable
    {
        private readonly List<CheckableChannelTreeViewModel> _channels = new List<CheckableChannelTreeViewModel>();
        private IExtendedTree _tree;

        /// <summary>A camera's (or a content node's) check changed (the node is passed).</summary>
        public event Action<CheckableChannelTreeViewModel> CheckedStateChanged;

        /// <summary>The top node the tree shows: the first under the tree's root.</summary>
        public TreeViewModel TopVisibleNode => _tree?.GetRoot().Children.FirstOrDefault();

        /// <summary>
        /// Builds the tree anew: the groups below root, each with its cameras among channelIds; hideEmptyGroups leaves out
        /// the groups with none of them.
        /// </summary>
        public void BuildChannelsTree(IExtendedTree tree, ISecObjectDescription root, IEnumerable<Guid> channelIds, bool hideEmptyGroups)
        {
            Clear();
            _tree = tree;
            tree.ReCreateRootCollection();
            var shown = new HashSet<Guid>(channelIds ?? Enumerable.Empty<Guid>());
            if (root != null)
                AddObject(tree.GetRoot(), root, shown, hideEmptyGroups);
        }

        /// <summary>
        /// Puts under each camera node the content nodes (a channel's zones, say) the given function makes for it; they are
        /// checkable like the cameras and found by GetCheckedChannels by their kind (the 009 queue and 028 shelf reports).
        /// </summary>
        public void BuildContentForChannelNode(Func<CheckableChannelTreeViewModel, IEnumerable<CheckableChannelTreeViewModel>> createContent)
        {
            foreach (var channel in _channels.Where(c => c.TreeItemType == TreeItemType.Camera).ToList())
            {
                foreach (var content in createContent(channel))
                {
                    content.CheckedStateChanged += OnChannelCheckedStateChanged;
                    _channels.Add(content);
                    channel.Children.Add(content);
                }
            }
        }

        public void ExpandAllTree(bool isExpanded)
        {
            _tree?.ExpandAllTree(isExpanded);
        }

        public void SetCheckedChannelsByGuid(IEnumerable<Guid> channelIds)
        {
            var ids = new HashSet<Guid>(channelIds ?? Enumerable.Empty<Guid>());
            foreach (var channel in _channels)
                channel.IsChecked = ids.Contains(channel.Description.Id);
        }

        /// <summary>The checked nodes, of the given kinds (all kinds when null).</summary>
        public List<CheckableChannelTreeViewModel> GetCheckedChannels(IEnumerable<TreeItemType> itemTypes = null)
        {
            return _channels.Where(c => c.IsChecked == true && (itemTypes == null || itemTypes.Contains(c.TreeItemType))).ToList();
        }

        public List<Guid> GetCheckedChannelsGuids()
        {
            return GetCheckedChannels().Select(c => c.Description.Id).Distinct().ToList();
        }

        public void Dispose()
        {
            Clear();
        }

        private bool AddObject(TreeViewModel parent, ISecObjectDescription obj, HashSet<Guid> shown, bool hideEmptyGroups)
        {
            var any = false;
            foreach (var child in obj.ChildObject ?? Enumerable.Empty<ISecObjectDescription>())
            {
                var group = new CheckableChannelTreeViewModel(TreeItemType.Group, child as ISecObjectOrChanelDescription);
                if (AddObject(group, child, shown, hideEmptyGroups) || !hideEmptyGroups)
                {
                    parent.Children.Add(group);
                    any = true;
                }
            }
            foreach (var channel in (obj.Channels ?? Enumerable.Empty<IChannelDescription>()).Where(c => shown.Contains(c.Id)))
            {
                var node = new CheckableChannelTreeViewModel(TreeItemType.Camera, new ChannelNode(channel.Id, channel.Name));
                node.CheckedStateChanged += OnChannelCheckedStateChanged;
                _channels.Add(node);
                parent.Children.Add(node);
                any = true;
            }
            return any;
        }

        private void OnChannelCheckedStateChanged(CheckableTreeViewModel node)
        {
            CheckedStateChanged?.Invoke((CheckableChannelTreeViewModel)node);
        }

        private void Clear()
        {
            foreach (var channel in _channels)
                channel.CheckedStateChanged -= OnChannelCheckedStateChanged;
            _channels.Clear();
        }

        private sealed class ChannelNode : ISecObjectOrChanelDescription
        {
            public ChannelNode(Guid id, string name)
            {
                Id = id;
                Name = name;
            }

            public Guid Id { get; }

            public string Name { get; }
        }
    }
}
