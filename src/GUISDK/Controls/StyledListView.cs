using System.Windows.Controls;

namespace GUISDK.Controls
{
    /// <summary>
    /// GUISDK's list view in the client's style (the car catalogue's and groups editor's lists); a plain list view.
    /// </summary>
    public class StyledListView : ListView
    {
    }
}
