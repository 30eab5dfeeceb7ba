/*
 * Checkable tree node shown with a folder icon, used by the tree controller for the root, domains
 * and territory folders.
 */
using GUISDK.Controls.Trees.ViewModels.TreeViewModels;

namespace ParsecPlugin
{
    internal class FolderTreeElementViewModel : CheckableTreeViewModelWithIcon
    {
        public FolderTreeElementViewModel(string name)
            : base(name, "ConfiguratorFilledFolder19Px")
        {
        }
    }
}
