/*
 * Checkable tree item from the GUI SDK whose constructor only adds a display name.
 */
using System.Linq.Expressions;
using GUISDK;

namespace OrionPlugin.GUI
{
    internal class CheckableTreeViewModel : GUISDK.CheckableTreeViewModel
    {
        public CheckableTreeViewModel(string name) : base(TreeItemType.CheckableItem)
        {
            Name = name;
        }
    }
}
