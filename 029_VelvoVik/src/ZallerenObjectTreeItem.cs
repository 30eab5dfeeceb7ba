/*
 * Wraps an entity as a checkable tree node labelled with the entity's name. It keeps the entity so
 * that checked nodes can be mapped back to entity IDs.
 */
using System.Diagnostics;
using GUISDK.Controls.Trees.ViewModels.TreeViewModels;

[DebuggerDisplay("{ZallerenObject.Name} {ZallerenObject.Id} IsChecked = {IsChecked}")]
internal class ZallerenObjectTreeItem : CheckableTreeViewModelWithIcon
{
    [DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private readonly EntityBase _zallerenObject;


    public ZallerenObjectTreeItem( EntityBase zallerenObject ) : base(zallerenObject.Name)
    {
        _zallerenObject = zallerenObject;
    }


    public EntityBase ZallerenObject { get { return _zallerenObject; } }
}
