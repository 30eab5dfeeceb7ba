namespace GUISDK.Controls.Trees.ViewModels.TreeViewModels
{
    /// <summary>
    /// A tree node with a check box and an icon (by the icon's resource name). Checking or unchecking a node does the
    /// same to every node under it.
    /// </summary>
    public class CheckableTreeViewModelWithIcon : TreeViewModel
    {
        private bool? _isChecked = false;

        public CheckableTreeViewModelWithIcon(string name, string iconName = null)
            : base(name)
        {
            IconName = iconName;
        }

        public string IconName { get; }

        /// <summary>Raised after the node's own check box state was set.</summary>
        public event System.Action<CheckableTreeViewModelWithIcon> CheckedStateChanged;

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
                CheckedStateChanged?.Invoke(this);
                if (value == null)
                    return;
                foreach (var child in Children)
                    if (child is CheckableTreeViewModelWithIcon checkable)
                        checkable.IsChecked = value;
            }
        }
    }
}
