using System;

namespace GUISDK
{
    /// <summary>The kind of a checkable tree node: a group of nodes, a remote device, or a plain checkable item.</summary>
    public enum TreeItemType
    {
        Group,
        RemoteDevice,
        CheckableItem,
        // people counting: a camera of a channel tree (CheckableChannelTreeBuilder)
        Camera,
        // 009's queue counter report: a zone of a camera (QueueCounterReport.AddZonesToChannelInTree)
        Merger,
        // a zone of a camera, a content node under it (028's ShelfReport)
        ChannelZoneWithContent
    }

    /// <summary>
    /// A tree node of one kind whose check box state its owner follows (CheckedStateChanged, raised after the state
    /// changed, also when a parent's check reaches it).
    /// </summary>
    public class CheckableTreeViewModel : TreeViewModel
    {
        public CheckableTreeViewModel(TreeItemType itemType)
        {
            ItemType = itemType;
            SelectionChanged += (node, isChecked) => CheckedStateChanged?.Invoke(this);
        }

        public TreeItemType ItemType { get; }

        public event Action<CheckableTreeViewModel> CheckedStateChanged;
    }
}
