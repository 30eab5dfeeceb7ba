using System;
using System.Collections.ObjectModel;
using System.Windows;
using GUISDK.Controls.Polygon;
using GUISDK.Helpers;

namespace GUISDK.Controls.ResizingBorder
{
    /// <summary>
    /// The view model of the zone editor drawn over the video: the zones it shows, the one being edited, and the news
    /// of a zone whose points the user has moved (PolygonChanged).
    /// </summary>
    public class ResizingBorderEditorVm : BaseViewModel
    {
        public ObservableCollection<ZonePolygon> Polygons
        {
            get { return NotifyPropertyGet(() => Polygons); }
            set { NotifyPropertySet(() => Polygons, value); }
        }

        public int SelectedZoneIndex
        {
            get { return NotifyPropertyGet(() => SelectedZoneIndex); }
            set { NotifyPropertySet(() => SelectedZoneIndex, value); }
        }

        public event Action<PolygonChangedEventArgs> PolygonChanged;

        /// <summary>The editor moved the points of the selected zone.</summary>
        public void SetSelectedPolygonPoints(Point[] points)
        {
            PolygonChanged?.Invoke(new PolygonChangedEventArgs(SelectedZoneIndex, points));
        }
    }
}
