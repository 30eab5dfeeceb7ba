/*
 * Collects the IDs of items whose check state is true, leaving out unchecked and null states.
 */
using System.Collections.Generic;
using System.Linq;

internal static class CheckedIdExtensions
{
    public static List<int> GetCheckedIds( this List<ZallerenObjectTreeItem> items )
    {
        return items.Where( ( item ) => item.IsChecked.GetValueOrDefault() ).Select( item => item.ZallerenObject.Id ).ToList();
    }
}
