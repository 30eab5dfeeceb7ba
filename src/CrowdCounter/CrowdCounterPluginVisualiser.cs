/*
 * Draws crowd-count overlays onto one DrawingVisual that Initialize attaches to the host drawing
 * panel. Initialize must run before any drawing, because it sets the culture and the shared
 * visualizer params (creating them if absent), then builds the menu toggle. ProcessEvent forwards
 * zone-count events to DrawCrowdCount, which keeps the last event so the show-zones toggle can
 * redraw or blank it. Each Draw method and Clear reopens that same visual, so every call replaces
 * what was drawn before rather than adding to it.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using GUISDK;
using GUISDK.Controls;
using CrowdCounter.Common;
using Localization;
using Strings = Localization.Strings;
using GUISDK.Themes;

namespace CrowdCounter
{
    class CrowdCounterPluginVisualiser : PluginVisualiser
    {
        /// <summary>
        /// Supplies the label font size and the check for whether labels are drawn, both worked out
        /// from the panel width.
        /// </summary>
        readonly PanelGeometry layoutMetrics = new PanelGeometry();
        /// <summary>
        /// The only visual this class draws into; it is added to the panel in Initialize and
        /// exposed through RenderVisual.
        /// </summary>
        private readonly DrawingVisual drawingVisual = new DrawingVisual();

        public override DrawingVisual RenderVisual
        {
            get { return drawingVisual; }
        }

        private System.Globalization.CultureInfo culture;
        private MenuAction showZonesMenuAction;
        private CrowdCounterVisualizerParams visualizerParams;
        /// <summary>
        /// The most recent zone event drawn, replayed when the show-zones toggle changes; null
        /// until the first event arrives.
        /// </summary>
        private CrowdCountVisEvent lastVisEvent;
        public CrowdCounterPluginVisualiser(Guid e)
            : base(e)
        {
        }

        public override void Initialize(Guid e, IPluginClientToolSet f,
            IPluginVisualizerSet g)
        {
            g.DrawingPanel.AddVisual(drawingVisual);

            base.Initialize(e, f, g);

            culture = LocalizationManager.Instance.CurrentLanguage;
            var pluginVisualizerParams = g.VisualizeParams;
            // When the host holds no params object yet, a new one is created and stored back, so
            // the cast below and later toggles work on that same instance.
            if (pluginVisualizerParams.ParamsRef == null)
                pluginVisualizerParams.ParamsRef = CrowdCounterVisualizerParams.Create();
            visualizerParams = (CrowdCounterVisualizerParams) pluginVisualizerParams.ParamsRef;

            CreateMenu();
        }

        private void CreateMenu()
        {
            // The check state starts from the stored IsShowZones, so the menu matches the setting
            // the params already carry.
            showZonesMenuAction = new MenuAction(3, 0x7FFFFFFE, null)
            {
                IsCheckable = true, IsPlugin = true, IsImage = true,
                Header = Strings.Plugins.CrowdCounter.ShowZonesMenuItem,
                IsChecked = visualizerParams.IsShowZones,
                PathImage = PathIconDictionary.GetTemplateByName("HeatMap24Px"),
                Command = new RelayCommand(OnShowZonesToggled)
            };

            RegisterPluginMenuAction(showZonesMenuAction);
        }

        protected override void ApplyDefaults()
        {
            // Forces zones on, then runs the toggle handler so the params and the drawing follow
            // the menu state.
            showZonesMenuAction.IsChecked = true;
            OnShowZonesToggled(null);
        }

        private void OnShowZonesToggled(object e)
        {
            // The command argument is ignored; the handler reads the menu's check state as it
            // stands after the click and copies it into the shared params.
            visualizerParams.IsShowZones = ((System.Windows.Controls.MenuItem) showZonesMenuAction).IsChecked;
            if (!visualizerParams.IsShowZones)
                Clear();
            // Turning zones on redraws the last event straight away instead of waiting for the
            // next one; turning them off leaves the visual empty, because that redraw draws
            // nothing while IsShowZones is false.
            if (lastVisEvent != null)
                DrawCrowdCount(lastVisEvent);
        }

        public override void ProcessEvent(Guid channelId, RawEvent chEv, bool isAlarm)
        {
            // Only CrowdCountVisEvent is handled here; any other event type is ignored and leaves
            // the current drawing in place.
            var visEv = chEv as CrowdCountVisEvent;
            if (visEv != null)
                DrawCrowdCount(visEv);
        }

        public void DrawCrowdCount(CrowdCountVisEvent e)
        {
            // The context is opened before the IsShowZones check, so with zones hidden the close
            // in the else branch empties the visual, while lastVisEvent still records the event
            // for a later toggle.
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            lastVisEvent = e;

            if (visualizerParams.IsShowZones)
            {
                try
                {

                    double width = DrawPanel.PanelWidth;
                    double height = DrawPanel.PanelHeight;

                    double fontSize = layoutMetrics.GetFontSize(width);

                    var zoneBrush = new SolidColorBrush(StyleDictionary.OrangeBrush.Color) { Opacity = 0.2 };
                    var textBrush = new SolidColorBrush(StyleDictionary.WhiteBrush.Color) { Opacity = 0.7 };
                    var errorBrush = new SolidColorBrush(Colors.Red);
                    var typeface = new Typeface(StyleDictionary.RegularFontFamily.Source);
                    var pen = new Pen(StyleDictionary.OrangeBrush, 1.0);

                    foreach (var zone in e.Data)
                    {
                        // ZoneRect is in fractions of the panel size; for example, Left 0.25 on an
                        // 800-wide panel places the zone at x = 200.
                        System.Windows.Rect location = new Rect(zone.ZoneRect.Left*width,
                            zone.ZoneRect.Top*height, zone.ZoneRect.Width*width, zone.ZoneRect.Height*height);
                        drawingContext.DrawRectangle(zoneBrush, pen, location);

                        // A count above MaxCnt is drawn in red with a leading "!"; for example,
                        // Cnt 12 with MaxCnt 10 gives "!Name: 12", while a count equal to MaxCnt
                        // stays in normal text.
                        var txtZ = zone.Cnt > zone.MaxCnt
                            ? new FormattedText("!" + zone.Name + ": " + zone.Cnt, culture,
                                  System.Windows.FlowDirection.LeftToRight,
                                  typeface, fontSize, errorBrush)
                            : new FormattedText(zone.Name + ": " + zone.Cnt, culture,
                                  System.Windows.FlowDirection.LeftToRight,
                                  typeface, fontSize, textBrush);
                        // Zone rectangles are always drawn, but the name labels appear only when
                        // layoutMetrics accepts the panel width.
                        if (layoutMetrics.IsFitWidth(width))
                        {
                            // The backing box is 6 wider and 1 taller than the text, and the text
                            // is offset by (2, 1), so it sits inside that padding at the zone's
                            // top-left corner.
                            var txtRect = new Rect(zone.ZoneRect.Left*width, zone.ZoneRect.Top*height, txtZ.Width + 6,
                                txtZ.Height + 1);
                            var txtRectBrush = new SolidColorBrush(StyleDictionary.DarkBrush.Color);
                            txtRectBrush.Opacity = StyleDictionary.ComponentOpacity;
                            drawingContext.DrawRectangle(txtRectBrush, null, txtRect);
                            drawingContext.DrawText(txtZ, new Point(zone.ZoneRect.Left*width + 2,
                                zone.ZoneRect.Top*height + 1));
                        }
                    }
                }
                finally
                {
                    // Closing in finally ends the render even when drawing throws, so the visual
                    // is not left open.
                    drawingContext.Close();
                }
            }
            else
                drawingContext.Close();
        }

        /// <summary>
        /// Draws a single orange message at a fixed size of 32 at (40, 40), replacing any zone
        /// overlay.
        /// </summary>
        public void DrawNotice(CrowdCountNoticeEvent e)
        {
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            try
            {
                string comment = e.Comment;
                var textOrigin = new Point {X = 40, Y = 40};
                var typeface = new Typeface("Calibri Bold");
                var brush = StyleDictionary.OrangeBrush;
                var txt = new FormattedText(comment, culture,
                    System.Windows.FlowDirection.LeftToRight, typeface, 32, brush);
                drawingContext.DrawText(txt, textOrigin);
            }
            finally
            {
                drawingContext.Close();
            }
        }

        public void DrawAlert(CrowdCountAlertEvent e)
        {
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            try
            {
                string comment = e.Comment;
                var textOrigin = new Point {X = 40, Y = 40};
                var typeface = new Typeface("Calibri Bold");
                var brush = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
                // The font scales with panel width against a base of 800 and is capped at 32, then
                // truncated to an int: width 400 gives 16, and width 1000 gives 32.
                int fSize = (int) Math.Min(32*DrawPanel.PanelWidth/800, 32);
                var txt = new FormattedText(comment, culture,
                    System.Windows.FlowDirection.LeftToRight, typeface, fSize, brush);
                drawingContext.DrawText(txt, textOrigin);
            }
            finally
            {
                drawingContext.Close();
            }
        }

        public void DrawCalm(CrowdCountCalmEvent e)
        {
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            try
            {
                string comment = e.Comment;
                var textOrigin = new Point {X = 40, Y = 40};
                var typeface = new Typeface("Calibri Bold");
                var brush = new SolidColorBrush(Color.FromArgb(255, 0, 200, 0));
                // Uses the same width-scaled size as DrawAlert, but with green text.
                int fSize = (int) Math.Min(32*DrawPanel.PanelWidth/800, 32);
                var txt = new FormattedText(comment, culture,
                    System.Windows.FlowDirection.LeftToRight, typeface, fSize, brush);
                drawingContext.DrawText(txt, textOrigin);
            }
            finally
            {
                drawingContext.Close();
            }
        }

        /// <summary>
        /// Like DrawNotice, but with a fixed font size of 60.
        /// </summary>
        public void DrawGenericEvent(CrowdCountEvent e)
        {
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            try
            {
                string comment = e.Comment;
                var textOrigin = new Point {X = 40, Y = 40};
                var typeface = new Typeface("Calibri Bold");
                var brush = StyleDictionary.OrangeBrush; 
                var txt = new FormattedText(comment, culture,
                    System.Windows.FlowDirection.LeftToRight, typeface, 60, brush);
                drawingContext.DrawText(txt, textOrigin);
            }
            finally
            {
                drawingContext.Close();
            }
        }

        /// <summary>
        /// Opening and closing the context with nothing drawn leaves the visual empty.
        /// </summary>
        public override void Clear()
        {
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            drawingContext.Close();
        }
    }
}
