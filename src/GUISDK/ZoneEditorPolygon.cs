using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace GUISDK
{
    /// <summary>
    /// The queue counter's settings screen's zone editor: the channel's zones (ZoneList) drawn as polygons over the control
    /// (points 0..1 of the frame), the selected one (SelectedIndex) edited with the mouse (left button adds a point, up to
    /// the most points given to Initialize; right button takes the last one off); Insert adds a new zone
    /// (AddNewZoneAction), Delete removes the selected one (DeleteZoneAction). Written beside 013's ZoneEditorBrush.
    /// </summary>
    public class ZoneEditorPolygon : FrameworkElement, IDisposable
    {
        public static readonly DependencyProperty ZoneListProperty = DependencyProperty.Register("ZoneList",
            typeof(IList<ZonePolygon>), typeof(ZoneEditorPolygon), new FrameworkPropertyMetadata(null, OnZonesChanged));

        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex",
            typeof(int), typeof(ZoneEditorPolygon), new FrameworkPropertyMetadata(0, OnZonesChanged));

        public event Action<ZonePolygon> AddNewZoneAction;

        public event Action<Guid> DeleteZoneAction;

        private uint _maxPointCount = uint.MaxValue;

        public ZoneEditorPolygon()
        {
            Focusable = true;
        }

        public Guid ChannelId { get; private set; }

        public IList<ZonePolygon> ZoneList
        {
            get { return (IList<ZonePolygon>)GetValue(ZoneListProperty); }
            set { SetValue(ZoneListProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>Whether the user may add and delete zones (else only their points are edited).</summary>
        public bool IsFixedZoneCount { get; private set; }

        /// <summary>Edits the zones of the channel, each of at most maxPointCount points.</summary>
        public void Initialize(Guid channelId, IList<ZonePolygon> zones, uint maxPointCount, bool isFixedZoneCount)
        {
            ChannelId = channelId;
            _maxPointCount = maxPointCount;
            IsFixedZoneCount = isFixedZoneCount;
            ZoneList = zones;
        }

        private ZonePolygon SelectedZone
        {
            get { return ZoneList != null && SelectedIndex >= 0 && SelectedIndex < ZoneList.Count ? ZoneList[SelectedIndex] : null; }
        }

        private static void OnZonesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoneEditorPolygon)d).InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (ZoneList == null || ActualWidth <= 0 || ActualHeight <= 0)
                return;
            foreach (var zone in ZoneList)
            {
                if (zone.Points.Count == 0)
                    continue;
                var selected = zone == SelectedZone;
                var geometry = new StreamGeometry();
                using (var context = geometry.Open())
                {
                    context.BeginFigure(Scale(zone.Points[0]), selected, true);
                    for (var i = 1; i < zone.Points.Count; i++)
                        context.LineTo(Scale(zone.Points[i]), true, false);
                }
                drawingContext.DrawGeometry(selected ? new SolidColorBrush(Color.FromArgb(96, 0, 160, 255)) : null,
                    new Pen(selected ? Brushes.DeepSkyBlue : Brushes.Gray, 2), geometry);
            }
        }

        private Point Scale(Point point)
        {
            return new Point(point.X * ActualWidth, point.Y * ActualHeight);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            Focus();
            var zone = SelectedZone;
            if (zone == null || ActualWidth <= 0 || ActualHeight <= 0)
                return;
            var point = e.GetPosition(this);
            if (e.ChangedButton == MouseButton.Left && zone.Points.Count < _maxPointCount)
                zone.Points.Add(new Point(Math.Max(0, Math.Min(1, point.X / ActualWidth)), Math.Max(0, Math.Min(1, point.Y / ActualHeight))));
            else if (e.ChangedButton == MouseButton.Right && zone.Points.Count > 0)
                zone.Points.RemoveAt(zone.Points.Count - 1);
            InvalidateVisual();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (IsFixedZoneCount)
                return;
            if (e.Key == Key.Insert && AddNewZoneAction != null)
                AddNewZoneAction(new ZonePolygon(Localization.Strings.BrirarelSDK.ZoneDefaultName + " " + ((ZoneList?.Count ?? 0) + 1)));
            else if (e.Key == Key.Delete && SelectedZone != null && DeleteZoneAction != null)
                DeleteZoneAction(SelectedZone.Id);
            InvalidateVisual();
        }

        public void Dispose()
        {
            AddNewZoneAction = null;
            DeleteZoneAction = null;
        }
    }
}
