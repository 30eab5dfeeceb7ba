/*
 * Checkable folder node for the device tree, given a fixed icon name.
 */
using GUISDK.Controls.Trees.ViewModels.TreeViewModels;

internal class FolderTreeViewModel : CheckableTreeViewModelWithIcon
{
    #region Constructors

    public FolderTreeViewModel(string name) : base(name, "ConfiguratorFilledFolder19Px")
    {
    }

    #endregion
}
