/*
 * Check-box combo items: GroupItem wraps a database group and takes its name, selection state and
 * colour as a brush; ChannelItem pairs a channel ID with a display name.
 */
using System.Windows.Media;
using System;
using FaceVACSPlugin.GUI;

namespace FaceVACSPlugin
{
    public class GroupItem : ComboWithCheckBoxesItem
    {
        public DBGroup Group;

        public GroupItem(DBGroup group, bool isSelected) : base(group.Name)
        {
            Group = group;
            IsSelected = isSelected;
            Color = new SolidColorBrush(group.GetColor());
        }
    }

    public class ChannelItem : ComboWithCheckBoxesItem
    {
        public Guid ChannelId;
        public ChannelItem(Guid chnId, string Name) : base (Name)
        {
            ChannelId = chnId;
        }

        
    }
}
