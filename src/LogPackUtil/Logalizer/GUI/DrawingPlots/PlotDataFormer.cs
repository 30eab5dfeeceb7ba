/*
 * Builds an OxyPlot PlotModel from a list of plots. One date-time x-axis spans all plots plus a
 * minute on each side, and a visible 0 to 100 left axis is added. Each plot gets its own line
 * style and color from a LinePropertyProvider. Each part of a plot becomes a separate line series
 * bound to a hidden y-axis keyed by the plot's index, and a mouse-down on the series calls Show on
 * an AxesVisibilityController built for that axis.
 */
using System.Collections.Generic;
using System.Linq;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace LogPackUtil.Logalizer.GUI.DrawingPlots
{
	internal class PlotDataFormer
	{
		private const string DateTimeFormatString = "dd.MM HH:mm";

		/// <summary>
		/// Read when the x-axis is built, so CanScrolling must be called before GetPlotModel for it
		/// to take effect.
		/// </summary>
		private bool _canScrolling = true;

		public PlotDataFormer()
		{
		}

		public void CanScrolling(bool canScrolling)
		{
			_canScrolling = canScrolling;
		}

		public PlotModel GetPlotModel(List<Plot> plots)
		{
			LinePropertyProvider linePropertyProvider = new LinePropertyProvider();

			PlotModel model = new PlotModel();
			if (!plots.Any())
				return model;

			// MinX and MaxX are OxyPlot date values, converted to DateTime so that the axis
			// builder can pad them by minutes.
			double minDate = plots.Min(plot => plot.MinX);
			double maxDate = plots.Max(plot => plot.MaxX);
			var startDateTime = DateTimeAxis.ToDateTime(minDate);
			var endDateTime = DateTimeAxis.ToDateTime(maxDate);

			DateTimeAxis xAxis = ConstructDateTimeAxis(startDateTime, endDateTime);
			model.Axes.Add(xAxis);

			// Every series sets YAxisKey, so none is drawn against this unkeyed axis.
			LinearAxis linearAxis = ConstructLinearAxis(0, 100);
			model.Axes.Add(linearAxis);

			for (int i = 0; i < plots.Count; i++)
			{
				Plot plot = plots[i];

				// Taken once per plot, so all parts of a plot share the same style and color.
				LineStyle lineStyle = linePropertyProvider.GetNextLineStyle();
				OxyColor color = linePropertyProvider.GetNextLineColor();

				string axisKey = i.ToString();
				double top = GetAxisTopValue(plot);
				List<PlotPart> plotParts = plot.GetParts();
				for (int j = 0; j < plotParts.Count; j++)
				{
					var plotPart = plotParts[j];
					LineSeries lineSeries = ConstructLineSeries(plotPart, plot.Description, lineStyle, color);
					lineSeries.YAxisKey = axisKey;
					// ConstructLineSeries turns legend rendering off, so only the first part
					// shows, giving one legend entry per plot.
					if (j == 0)
					{
						lineSeries.RenderInLegend = true;
					}
					
					model.Series.Add(lineSeries);

					// A new hidden axis is created for each part, all carrying the same key for
					// the plot.
					LinearAxis additionalAxis = ConstructLinearAxis(0, top);
					additionalAxis.Key = axisKey;
					additionalAxis.IsAxisVisible = false;

					AxesVisibilityController visibilityController
						= new AxesVisibilityController(model, additionalAxis, xAxis);
					lineSeries.MouseDown += visibilityController.Show;

					model.Axes.Add(additionalAxis);
				}
			}

			model.InvalidatePlot(true);

			return model;
		}

		private double GetAxisTopValue(Plot plot)
		{
			// The larger of 2% headroom plus one and twice the average wins. For example, MaxY 100
			// and average 30 give 103 against 60, so 103 is used, while MaxY 10 and average 8 give
			// 11.2 against 16, so 16 is used.
			double top = plot.MaxY * 1.02 + 1;

			double topSpecific = GetAverage(plot) * 2;

			return topSpecific < top ? top : topSpecific;
		}

		private double GetAverage(Plot plot)
		{
			var points = plot.GetParts().SelectMany(x => x.ToList()).ToList();
			// With no points the average is taken as 0, which avoids dividing by a zero count.
			if (!points.Any())
				return 0;

			return points.Sum(x => x.Y) / points.Count;
		}

		private static LineSeries ConstructLineSeries(PlotPart plotPart, string description, LineStyle lineStyle, OxyColor lineColor)
		{
			var lineSeries = new LineSeries
			{
				LineStyle = lineStyle,
				Title = description,
				TrackerFormatString = "{0}\n{2:dd/MM/yy HH:mm}\n{4:0.#}",
				Color = lineColor,
				CanTrackerInterpolatePoints = false,
				RenderInLegend = false
			};
			lineSeries.Points.AddRange(plotPart.ToList());
			return lineSeries;
		}

		private DateTimeAxis ConstructDateTimeAxis(System.DateTime startDateTime, System.DateTime endDateTime)
		{
			double minInternalDate = DateTimeAxis.ToDouble(startDateTime.AddMinutes(-1));
			double maxInternal = DateTimeAxis.ToDouble(endDateTime.AddMinutes(1));

			// MinimumRange is the smaller of the full padded span and 0.006, so a span shorter
			// than that cannot be zoomed in at all.
			double maxScrollValue = System.Math.Min(maxInternal - minInternalDate, 0.006);

			return new DateTimeAxis
			{
				Position = AxisPosition.Bottom,
				AbsoluteMinimum = minInternalDate,
				AbsoluteMaximum = maxInternal,
				Minimum = minInternalDate,
				Maximum = maxInternal,
				StringFormat = DateTimeFormatString,
				MajorGridlineStyle = LineStyle.Solid,
				MajorGridlineColor = OxyColors.WhiteSmoke,
				IsZoomEnabled = _canScrolling,
				MinimumRange = maxScrollValue,
			};
		}

		private LinearAxis ConstructLinearAxis(double minY, double maxY)
		{
			return new LinearAxis
			{
				Position = AxisPosition.Left,
				AbsoluteMaximum = maxY,
				AbsoluteMinimum = minY,
				Minimum = minY,
				Maximum = maxY,
				IsZoomEnabled = false,
			};
		}

		/// <summary>
		/// Wraps the single plot in a list and reuses the list overload.
		/// </summary>
		public PlotModel GetPlotModel(Plot plot)
		{
			var plots = new List<Plot> {plot};
			return GetPlotModel(plots);
		}
	}
}
