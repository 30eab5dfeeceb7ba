/*
 * Checkable tree node with a fixed folder icon, used for section folders.
 */
using GUISDK.Controls.Trees.ViewModels.TreeViewModels;

internal class FolderTreeNode : CheckableTreeViewModelWithIcon
{
    public FolderTreeNode( string name ) 
        : base(name, "ConfiguratorFilledFolder19Px")
    {
    }
}
