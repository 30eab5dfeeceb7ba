using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace GUISDK
{
    /// <summary>
    /// The settings screens' zone editor: the channel's zones (ZoneList) drawn as their maps over the control, the selected
    /// one (SelectedIndex) painted with the mouse (left button sets a map cell, right button clears it); Insert adds a
    /// new zone (AddNewZoneAction), Delete removes the selected one (DeleteZoneAction).
    /// </summary>
    public class ZoneEditorBrush : FrameworkElement, IDisposable
    {
        public static readonly DependencyProperty ZoneListProperty = DependencyProperty.Register("ZoneList",
            typeof(IList<ZoneBase>), typeof(ZoneEditorBrush), new FrameworkPropertyMetadata(null, OnZonesChanged));

        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex",
            typeof(int), typeof(ZoneEditorBrush), new FrameworkPropertyMetadata(0, OnZonesChanged));

        public event Action<ZoneBase> AddNewZoneAction;

        public event Action<Guid> DeleteZoneAction;

        public ZoneEditorBrush()
        {
            Focusable = true;
        }

        public Guid ChannelId { get; private set; }

        public IList<ZoneBase> ZoneList
        {
            get { return (IList<ZoneBase>)GetValue(ZoneListProperty); }
            set { SetValue(ZoneListProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>Edits the zones of the channel.</summary>
        public void Initialize(Guid channelId, IList<ZoneBase> zones)
        {
            ChannelId = channelId;
            ZoneList = zones;
        }

        private ZoneBase SelectedZone
        {
            get { return ZoneList != null && SelectedIndex >= 0 && SelectedIndex < ZoneList.Count ? ZoneList[SelectedIndex] : null; }
        }

        private static void OnZonesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoneEditorBrush)d).InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var zone = SelectedZone;
            if (zone == null || ActualWidth <= 0 || ActualHeight <= 0)
                return;
            var brush = new SolidColorBrush(Color.FromArgb(96, 0, 160, 255));
            double cellWidth = ActualWidth / zone.MapWidth, cellHeight = ActualHeight / zone.MapHeight;
            for (var row = 0; row < zone.MapHeight; row++)
                for (var column = 0; column < zone.MapWidth; column++)
                    if (zone.Map[row, column] != 0)
                        drawingContext.DrawRectangle(brush, null, new Rect(column * cellWidth, row * cellHeight, cellWidth, cellHeight));
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            Focus();
            Paint(e.GetPosition(this), e.ChangedButton == MouseButton.Left);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
                Paint(e.GetPosition(this), e.LeftButton == MouseButtonState.Pressed);
        }

        private void Paint(Point point, bool set)
        {
            var zone = SelectedZone;
            if (zone == null || ActualWidth <= 0 || ActualHeight <= 0)
                return;
            var column = (int)(point.X * zone.MapWidth / ActualWidth);
            var row = (int)(point.Y * zone.MapHeight / ActualHeight);
            if (row < 0 || row >= zone.MapHeight || column < 0 || column >= zone.MapWidth)
                return;
            zone.Map[row, column] = (byte)(set ? 1 : 0);
            InvalidateVisual();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Insert && AddNewZoneAction != null && (ZoneList?.Count ?? 0) < MaxZoneCount)
                AddNewZoneAction(new ZoneBase { Name = Localization.Strings.BrirarelSDK.ZoneDefaultName + " " + ((ZoneList?.Count ?? 0) + 1) });
            else if (e.Key == Key.Delete && SelectedZone != null && DeleteZoneAction != null)
                DeleteZoneAction(SelectedZone.Id);
            InvalidateVisual();
        }

        /// <summary>How many zones the user may add.</summary>
        public int MaxZoneCount { get; set; } = int.MaxValue;

        public void Dispose()
        {
            AddNewZoneAction = null;
            DeleteZoneAction = null;
        }
    }
}
