namespace Gardalor.GUI
{
    /// <summary>
    /// What a viewer's menu item (MenuAction) takes as its third constructor argument: its behaviour; a parent item is
    /// one (the item then is its sub-item), so a plain null there still means "no parent".
    /// </summary>
    public interface IMenuActionBehavior
    {
    }
}
