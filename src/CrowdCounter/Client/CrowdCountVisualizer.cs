/*
 * Draws crowd-count zones over a live video panel into one DrawingVisual that Initialize adds to
 * the drawing panel. Each CrowdCountVisEvent passed to ProcessEvent is kept as the last event and
 * drawn at once. A checkable menu item toggles the shared IsShowZones setting; toggling clears the
 * visual or redraws the kept event. Zone rectangles arrive as fractions of the panel and are
 * scaled by its current width and height. Zones whose count exceeds their maximum get a red frame
 * and a "!" label.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using CommonTools;
using CrowdCounter.Common;

namespace CrowdCounter.Client
{
	internal class CrowdCountVisualizer : Gardalor.GUI.PluginVisualiser
	{
		public override DrawingVisual RenderVisual { get { return _drawingVisual; } }

		readonly DrawingVisual _drawingVisual = new DrawingVisual();

		CultureInfo _ci;

		MenuAction _visEditorAction;
		CrowdCounterVisualizerParams _visualizerParams;
		CrowdCountVisEvent _lastVisualizeEvent = null;
		readonly Pen _redPen;
		readonly Pen _redPenThick;
		readonly Pen _orangePenBold;
		readonly Pen _orangeBlackPen;
		private readonly ZoneLabelLayout _geometryCalcer = new ZoneLabelLayout();

		/// <summary>
		/// Builds the pens once. A solid red 2 px pen is used for over-limit zones and a 1 px
		/// orange pen for the labels of normal zones. Each normal edge gets a 2 px pen with the
		/// theme white color (_redPenThick, despite its name) and a dashed orange 2 px pen drawn on
		/// top of it.
		/// </summary>
		public CrowdCountVisualizer(Guid taskID) : base(taskID)
		{
			var r = new SolidColorBrush(Colors.Red);
			var o = GUISDK.Themes.StyleDictionary.OrangeBrush;
			var w = new SolidColorBrush(GUISDK.Themes.StyleDictionary.WhiteBrush.Color);
			_redPen = new Pen(r, 2);
			_orangeBlackPen = new Pen(o, 1);
			_redPenThick = new Pen(w, 2);
			_orangePenBold = new Pen(o, 2);
            // Dashes of 3 followed by gaps of 5, in multiples of the pen thickness, starting at
            // offset 0.
            _orangePenBold.DashStyle = new DashStyle(new double[] { 3, 5 }, 0);
		}

		/// <summary>
		/// The settings come from the host's VisualizeParams. When none exist, a default object is
		/// created and stored back, so later IsShowZones changes go into that same object. It must
		/// be set before CreateMenuItem, which reads IsShowZones for the initial check state.
		/// </summary>
		public override void Initialize(Guid taskID, IPluginClientToolSet clientUtils, IPluginVisualizerSet visSvc)
		{
			visSvc.DrawingPanel.AddVisual(_drawingVisual);
			base.Initialize(taskID, clientUtils, visSvc);
			_ci = Localization.LocalizationManager.Instance.CurrentLanguage;

			var visParam = visSvc.VisualizeParams;

			//считываем заранее пару настроек из визуалайзера
			if (visParam.ParamsRef == null) visParam.ParamsRef = CrowdCounterVisualizerParams.Create();
			_visualizerParams = (CrowdCounterVisualizerParams)(visParam.ParamsRef);

			CreateMenuItem();
		}

		private void CreateMenuItem()
		{
			// The item starts checked or unchecked to match the stored IsShowZones, and its
			// command runs onClick.
			_visEditorAction = new MenuAction(2147483646, 3)
			{
				IsCheckable = true,
				IsPlugin = true,
				IsImage = true,
				Header = Localization.Strings.Plugins.CrowdCounter.ShowZonesMenuItem,
				IsChecked = _visualizerParams.IsShowZones,
				PathImage = GUISDK.Themes.PathIconDictionary.GetTemplateByName("HeatMap24Px"),
				Command = new GUISDK.Controls.RelayCommand(onClick)
			};
			this.RegisterPluginMenuAction(_visEditorAction);
		}

		/// <summary>
		/// Reads the new check state from the action cast to a WPF MenuItem, stores it, and clears
		/// when hidden. Replaying the last event then redraws when shown; when hidden,
		/// processVisualData only opens and closes the visual, so it stays empty.
		/// </summary>
		private void onClick(object o)
		{
			_visualizerParams.IsShowZones = ((System.Windows.Controls.MenuItem)_visEditorAction).IsChecked;
			if (!_visualizerParams.IsShowZones)
				Clear();
			//если уже успели принять настройку зон, то сразу показываем
			if (_lastVisualizeEvent != null)
				processVisualData(_lastVisualizeEvent);
		}

		/// <summary>
		/// Events of any other type are ignored.
		/// </summary>
		public override void ProcessEvent(Guid channelId, RawEvent chEv, bool isAlarm)
		{
			if (chEv is CrowdCountVisEvent)
			{
				var visEvent = chEv as CrowdCountVisEvent;
				processVisualData(visEvent);
			}
		}

		/// <summary>
		/// RenderOpen discards the visual's previous content, so each call rebuilds the whole
		/// picture from data alone. The event is stored even while zones are hidden, so switching
		/// them on can show it without waiting for a new event.
		/// </summary>
		private void processVisualData(CrowdCountVisEvent data)
		{
			//очистка
			DrawingContext dc = _drawingVisual.RenderOpen();
			_lastVisualizeEvent = data;//сохранение последних данных

			if (!_visualizerParams.IsShowZones)
			{
				dc.Close();
				return;
			}

			try
			{
				// Zone coordinates are fractions of the panel: with a panel 800 wide and
				// ZoneRect.Left 0.25, the zone starts at x 200.
				double w = DrawPanel.PanelWidth;
				double h = DrawPanel.PanelHeight;
				double relative = _geometryCalcer.GetRelative(w);
				Typeface typeface = new Typeface(GUISDK.Themes.StyleDictionary.RegularFontFamily.Source);
				foreach (var z in data.Data)
				{
					// Only a count strictly above the maximum is an overflow; Cnt 5 with MaxCnt 5
					// still gets the normal dashed frame.
					bool overflow = z.Cnt > z.MaxCnt;
					string zone = overflow ? $"! {z.Name}" : z.Name;
					var pen = overflow ? _redPen : _orangeBlackPen;

					if (!overflow)
					{
						Point p1 = new Point(z.ZoneRect.Left, z.ZoneRect.Top);
						Point p2 = new Point(z.ZoneRect.Right, z.ZoneRect.Top);
						Point p3 = new Point(z.ZoneRect.Right, z.ZoneRect.Bottom);
						Point p4 = new Point(z.ZoneRect.Left, z.ZoneRect.Bottom);
						List<Point> points = new List<Point>() { p1, p2, p3, p4 };
						// Walks the four corners in order. On the last pass i equals Count, so the
						// edge runs from bottom-left back to top-left and closes the outline.
						for (int i = 1; i <= points.Count; i++)
						{
							Point points1 = points[i - 1];
							Point points2 = i < points.Count ? points[i] : points[0];
							double x1 = points1.X * w;
							double y1 = points1.Y * h;
							double x2 = points2.X * w;
							double y2 = points2.Y * h;

							// The white line goes first and the dashed orange line over it, so the
							// gaps between dashes show white.
							dc.DrawLine(_redPenThick, new Point(x1, y1), new Point(x2, y2));
							dc.DrawLine(_orangePenBold, new Point(x1, y1), new Point(x2, y2));
						}
					}
					else
					{
						//двойная рамка на превышения
						double x = z.ZoneRect.Left * w;
						double y = z.ZoneRect.Top * h;
						double width = z.ZoneRect.Width * w;
						Rect rect = new Rect(x, y, width, z.ZoneRect.Height * h);
						dc.DrawRectangle(null, pen, rect);
						if (ArchiveMode)
							dc.DrawRectangle(null, pen, rect);
					}

					// The label reads name, current count and maximum separated by colons. Its
					// size comes from GetRelative for the panel width, and it takes the frame
					// pen's color: red for overflow, orange otherwise.
					FormattedText formattedText = new FormattedText(
						$"{zone}: {z.Cnt}: {z.MaxCnt}",
						_ci,
						FlowDirection.LeftToRight,
						typeface,
						relative,
						pen.Brush);

					// Skipped entirely when NeedDrawZoneName is false for this width; otherwise
					// placed 2 px right of and 1 px below the zone's top-left corner.
					if (_geometryCalcer.NeedDrawZoneName(w))
						dc.DrawText(formattedText,
							new Point((z.ZoneRect.Left * w) + 2, (z.ZoneRect.Top * h) + 1));
				}
			}
			finally
			{
				// Closing in finally keeps the context from staying open if drawing throws
				// partway.
				dc.Close();
			}
		}

		/// <summary>
		/// Opening and at once closing a render context leaves the visual empty.
		/// </summary>
		public override void Clear()
		{
			DrawingContext dc = _drawingVisual.RenderOpen();
			dc.Close();
		}

		/// <summary>
		/// Activation forces zones on: the item is checked and the click path runs, redrawing the
		/// last event if one exists.
		/// </summary>
		public override void OnActivated()
		{
			((System.Windows.Controls.MenuItem)_visEditorAction).IsChecked = true;
			onClick(null);
		}

	}
}
