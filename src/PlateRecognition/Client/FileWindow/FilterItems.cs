using System;

namespace PlateRecognition.Client.FileWindow
{
    /// <summary>A channel of the file window's channel filter (the face client's ChannelItem, 038).</summary>
    public class ChannelItem : FaceVACSPlugin.ChannelItem
    {
        public ChannelItem(Guid chnId, string name) : base(chnId, name)
        {
        }
    }

    /// <summary>
    /// A direction of the direction filters: 1 in, -1 out, 0 unknown (the values plate records keep), with its title.
    /// SelectionChange is raised when it is checked or unchecked.
    /// </summary>
    public class DirectionItem : ComboWithCheckBoxesItem
    {
        public int Direction;

        public event Action SelectionChange;

        public DirectionItem(int direction, string title, bool isSelected) : base(title)
        {
            Direction = direction;
            IsSelected = isSelected;
            StateChanged += item => SelectionChange?.Invoke();
        }
    }

    /// <summary>The items of a ComboWithCheckBoxes; their text is the titles of the checked ones (038's collection; in this
    /// namespace, as files that import 038's namespace too would find two).</summary>
    public class ComboWithCheckBoxesItems<T> : FaceVACSPlugin.GUI.ComboWithCheckBoxesItems<T>
    {
    }
}
