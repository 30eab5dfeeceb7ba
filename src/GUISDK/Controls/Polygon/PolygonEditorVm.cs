using System;
using System.Collections.ObjectModel;

namespace GUISDK.Controls.Polygon
{
    /// <summary>
    /// The GUI SDK's zone polygon editor's model (028's shelf zone editor): the zones it shows, the one selected, and its
    /// news of a zone whose points the user moved.
    /// </summary>
    public class PolygonEditorVm
    {
        public event Action<PolygonChangedEventArgs> PolygonChanged;

        public ObservableCollection<ZonePolygon> Polygons { get; set; }

        public int SelectedZoneIndex { get; set; }
    }
}
