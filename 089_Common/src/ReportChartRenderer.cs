/*
 * Draws a people-counting report onto a white bitmap: a legend for entries and exits, horizontal
 * grid lines with count labels on the left, and a pair of in/out bars per aggregated interval with
 * time labels along the bottom. CreateBitmap first sets the per-instance bar width and
 * value-to-pixel ratio, because the axis and bar drawing both read them. The series colors, grid
 * pen and font are static and are built by the first instance constructed. The plot area is inset
 * by HorOffset on each side, TopOffset above and BottomOffset below.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using Gardalor.ScheduledReports;
using Localization;
using Strings = Localization.Strings;
using PeopleCounting.Common;

sealed class ReportChartRenderer
{
	#region Constants

	private const int HorOffset = 50;
	private const int TopOffset = 70;
	private const int BottomOffset = 45;
	private const int LegendRectSize = 10;
	private const int LegendBarWidth = 1;
	private const string EnterSeriesColor = "#FF0094D1";
	private const string ExitSeriesColor = "#FFE84D30";
	private const string GridVectorColor = "#FF364050";

	#endregion Constants

	#region Static fields

	private static Color _enterSeriesColor;

	private static Color _exitSeriesColor;

	private static Font _titleFont;

	private static Pen _gridVectorPen;

	private static bool _isInitialized = false;

	#endregion Static fields

	public ReportChartRenderer()
	{
		// Later instances reuse the static colors, pen and font built by the first one.
		if (_isInitialized) return;

		InitializeReportBitmapComponents();
		_isInitialized = true;
	}


	#region Fields

	/// <summary>
	/// Pixels per interval, set by CreateBitmap before drawing and read by DrawBars.
	/// </summary>
	private float _barWidth = 1f;

	/// <summary>
	/// Pixels per counted person, set by CreateBitmap and read by both the grid and the bars.
	/// </summary>
	private double _valueToPixelRatio = 1d;

	#endregion Fields

	#region Public methods

	public Bitmap CreateBitmap(IScheduledReportSettings settings, object reportData, Size size)
	{
		var data = (PeopleCountingScheduledReportData)reportData;
		var peopleCountingReportSettings = (PeopleCountingScheduledReportSettings)settings;
		var reportBitmap = new Bitmap(size.Width, size.Height);

		using (var graphics = Graphics.FromImage(reportBitmap))
		{
			var backgroundBrush = new SolidBrush(Color.White);
			var backgroundRect = new Rectangle(0, 0, size.Width, size.Height);
			graphics.FillRectangle(backgroundBrush, backgroundRect);
			backgroundBrush.Dispose();

			var intervalsCount = data.Intervals.Count;
			// Subtracting 100 removes the two HorOffset margins, so an 800-pixel-wide bitmap with
			// 35 intervals gives 20 pixels per interval.
			_barWidth = (float)(size.Width - 100) / intervalsCount;
			// The drawable height excludes the top and bottom offsets, so a 400-pixel-high bitmap
			// scales counts into 285 pixels.
			_valueToPixelRatio = data.GetValueToPixelRatio(size.Height - TopOffset - BottomOffset);

			DrawLegexArea(graphics);
			// The grid is drawn before the bars so that the bars paint over the grid lines.
			DrawAxisArea(reportBitmap.Size, data, graphics);
			DrawIntervalValues(reportBitmap.Size, data.Intervals, peopleCountingReportSettings, graphics);
		}

		return reportBitmap;
	}

	private static void InitializeReportBitmapComponents()
	{
		_enterSeriesColor = ConvertHexColorToColor(EnterSeriesColor);
		_exitSeriesColor = ConvertHexColorToColor(ExitSeriesColor);
		_gridVectorPen = new Pen(ConvertHexColorToColor(GridVectorColor));
		_titleFont = new Font("Open Sans", 13, GraphicsUnit.Pixel);
	}

	/// <summary>
	/// Each two-digit hex pair becomes one channel value. Three pairs give an opaque RGB color and
	/// four give ARGB with alpha first, so "#80112233" yields alpha 128, red 17, green 34, blue 51.
	/// Any other pair count falls back to black.
	/// </summary>
	private static Color ConvertHexColorToColor(string hexColor)
	{
		var groups = new List<int>();
		var hexValuePart = "[0-9A-F]{2}";
		var regexp = new Regex(hexValuePart, RegexOptions.IgnoreCase);
		var matches = regexp.Matches(hexColor);

		foreach (Match item in matches)
		{
			var previewHex = item.Groups[0].Value;

			var colorIntValue = int.Parse(previewHex, System.Globalization.NumberStyles.HexNumber);
			groups.Add(colorIntValue);
		}

		switch (groups.Count)
		{
			case 3: //RRGGBB
				return Color.FromArgb(groups[0], groups[1], groups[2]);

			case 4: //AARRGGBB
				return Color.FromArgb(groups[0], groups[1], groups[2], groups[3]);
		}

		return Color.Black;
	}

	/// <summary>
	/// Draws two legend rows 18 pixels apart, each a 20 by 10 swatch at x 5 shifted 5 pixels down
	/// to line up with its label at x 30.
	/// </summary>
	private static void DrawLegexArea(Graphics graphics)
	{
		var enterSeriesBrush = new SolidBrush(_enterSeriesColor);
		var exitSeriesBrush = new SolidBrush(_exitSeriesColor);

		var intervalNameOffset = LegendRectSize;
		graphics.FillRectangle(enterSeriesBrush, new Rectangle(5, intervalNameOffset + 5, 20, LegendRectSize));
		graphics.DrawString($"{Strings.Plugins.PeopleCounting.GUI.Report.EnterSeries}", _titleFont, Brushes.Black, 30, intervalNameOffset);

		intervalNameOffset += 18;

		graphics.FillRectangle(exitSeriesBrush, new Rectangle(5, intervalNameOffset + 5, 20, LegendRectSize));
		graphics.DrawString($"{Strings.Plugins.PeopleCounting.GUI.Report.ExitSeries}", _titleFont, Brushes.Black, 30, intervalNameOffset);

		enterSeriesBrush.Dispose();
		exitSeriesBrush.Dispose();
	}

	private void DrawIntervalValues(Size reportSize, IReadOnlyList<CountBucket> intervalsData, PeopleCountingScheduledReportSettings peopleCountingReportSettings, Graphics graphics)
	{
		DrawBars(reportSize, intervalsData, peopleCountingReportSettings, graphics, true);
	}

	/// <summary>
	/// Converts usage records to buckets whose start equals their end, then draws them with no gap
	/// between interval pairs.
	/// </summary>
	private void DrawTouts(Size reportSize, List<PeopleCountingUsageData> groupedPersonFlows, PeopleCountingScheduledReportSettings peopleCountingReportSettings, Graphics graphics)
	{
		var intervalsData = groupedPersonFlows.ToBuckets();
		DrawBars(reportSize, intervalsData, peopleCountingReportSettings, graphics, false);
	}

	/// <summary>
	/// The loop runs one pass past the last interval. That pass draws zero-count bars and the
	/// closing tick at the right edge, labelled with the last interval's end time instead of a
	/// start time.
	/// </summary>
	private void DrawBars(Size reportSize, IReadOnlyList<CountBucket> intervalsData, PeopleCountingScheduledReportSettings peopleCountingReportSettings, Graphics graphics, bool useMargin)
	{
		if (intervalsData.Count == 0) return;

		var width = reportSize.Width;
		var height = reportSize.Height;
		// The gap is a quarter of the bar width and at least 1 pixel. With a 20-pixel width the
		// gap is 5, so the in bar starts 2 pixels in and each half bar is 10 minus 2, or 8, pixels
		// wide.
		var margin = Math.Max((int)(_barWidth * 0.25), 1);
		var intervalMargin = useMargin ? margin : 0;

		var backgroundBrush = new SolidBrush(_enterSeriesColor);
		var forgroundBrush = new SolidBrush(_exitSeriesColor);

		var agregatePeriodFormat = peopleCountingReportSettings.GetDateFormat();
		var valueFormat = peopleCountingReportSettings.GetSecondaryDateFormat();
		string lastValue = "";

		// Label thinning uses the first label's width. For example, 700 plot pixels and a 50-pixel
		// label fit 14 labels, so 35 intervals give a step of 35 / 14 + 1 = 3 and every third tick
		// is labelled.
		var textSize = graphics.MeasureString(intervalsData[0].EndTime.ToLocalTime().ToString(agregatePeriodFormat), _titleFont);
		var sizeMeasure = (int)((width - 100) / textSize.Width);
		var sizeMeasureCount = intervalsData.Count / sizeMeasure + 1;

		for (var i = 0; i <= intervalsData.Count; i++)
		{
			int inCount, outCount;

			if (i < intervalsData.Count)
			{
				inCount = (int)intervalsData[i].InCount;
				outCount = (int)intervalsData[i].OutCount;
			}
			else
			{
				inCount = 0;
				outCount = 0;
			}

			var currentBarOffset = (int)Math.Ceiling((i) * _barWidth) + HorOffset;
			var inBarOffset = currentBarOffset + (intervalMargin / 2);
			var inBarWidth = (int)(_barWidth / 2f) - (intervalMargin / 2);
			// The top is moved down 1 pixel and the height reduced by 1, so the bar's bottom lands
			// exactly on the baseline at height minus BottomOffset; rectIn.Bottom below is
			// therefore always the baseline.
			var rectIn = new Rectangle(inBarOffset, height - BottomOffset - (int)(inCount * _valueToPixelRatio) + 1, inBarWidth, (int)(inCount * _valueToPixelRatio) - 1);

			// The out bar begins where the in bar ends, so the pair sits side by side.
			var outBarOffset = rectIn.Right;
			var outBarWidth = (int)(_barWidth / 2f) - (intervalMargin / 2);
			var rectOut = new Rectangle(outBarOffset, height - BottomOffset - (int)(outCount * _valueToPixelRatio) + 1, outBarWidth, (int)(outCount * _valueToPixelRatio) - 1);

			graphics.FillRectangle(backgroundBrush, rectIn);
			graphics.FillRectangle(forgroundBrush, rectOut);
			graphics.DrawLine(_gridVectorPen, currentBarOffset, rectIn.Bottom, currentBarOffset, rectIn.Bottom + 2);

			// Every tick gets a 2-pixel mark, but only every sizeMeasureCount-th tick gets the
			// 5-pixel mark and labels.
			if (i % sizeMeasureCount != 0) continue;


			graphics.DrawLine(_gridVectorPen, currentBarOffset, rectIn.Bottom, currentBarOffset, rectIn.Bottom + 5);
			var periodLabel = i >= intervalsData.Count ? intervalsData[i - 1].EndTime.ToLocalTime().ToString(agregatePeriodFormat) : intervalsData[i].StartTime.ToLocalTime().ToString(agregatePeriodFormat);
			var size = graphics.MeasureString(periodLabel, _titleFont);
			// The label is centred on the tick, 7 pixels below the baseline.
			graphics.DrawString(periodLabel, _titleFont, Brushes.Black, currentBarOffset - (size.Width / 2), rectIn.Bottom + 7);

			if (valueFormat == "") continue;

			var dateLabel = i >= intervalsData.Count ? intervalsData[i - 1].EndTime.ToLocalTime().ToString(valueFormat) : intervalsData[i].StartTime.ToLocalTime().ToString(valueFormat);

			// The day label is drawn only when it differs from the last one drawn, so hourly
			// charts show each date once, in a row 14 pixels lower.
			if (dateLabel == lastValue) continue;

			graphics.DrawString(dateLabel, _titleFont, Brushes.Black, currentBarOffset - (size.Width / 2), rectIn.Bottom + 7 + 14);
			lastValue = dateLabel;
		}

		backgroundBrush.Dispose();
		forgroundBrush.Dispose();
	}

	/// <summary>
	/// The do-while loop always draws the zero line, even when the maximum is 0, and then adds a
	/// grid line every step up to the maximum. For a maximum of 137 the step is 50, giving lines at
	/// 0, 50 and 100. The maximum's own label is added only if it sits more than 15 pixels above
	/// the top grid line, so the labels do not overlap.
	/// </summary>
	private void DrawAxisArea(Size reportSize, PeopleCountingScheduledReportData data, Graphics graphics)
	{
		var maxCount = data.Intervals.Count > 0 ? data.MaxIntervalCountValue() : data.GetMaxRecordCount();
		var gridSizeDistance = GetGridDistanceFromMaxCount(maxCount);
		var i = 0;

		int lastMeasureOffset;

		do
		{
			// With a ratio of 0 every line falls on the baseline.
			lastMeasureOffset = reportSize.Height - (int)(i * _valueToPixelRatio) - BottomOffset;
			graphics.DrawLine(_gridVectorPen, HorOffset, lastMeasureOffset, reportSize.Width - HorOffset, lastMeasureOffset);
			graphics.DrawString(i.ToString(), _titleFont, Brushes.Black, 5, lastMeasureOffset - 5);
			i += gridSizeDistance;
		} while (i <= maxCount);

		var maxCountOffset = reportSize.Height - (int)(maxCount * _valueToPixelRatio) - BottomOffset;

		if (lastMeasureOffset - maxCountOffset > 15)
			graphics.DrawString(maxCount.ToString(), _titleFont, Brushes.Black, 5, maxCountOffset - 5);

		// Outlines the plot area, using the same 100-pixel horizontal inset as the bar width
		// calculation.
		graphics.DrawRectangle(_gridVectorPen, HorOffset, TopOffset, reportSize.Width - 100, reportSize.Height - BottomOffset - TopOffset);
	}

	/// <summary>
	/// HorOffset supplies the value 50 for two of these thresholds. Steps are 1 below 10, 5 below
	/// 50, 10 below 100, 50 below 300, 100 below 1000, 1000 below 10000, and 5000 above that, so a
	/// maximum of 500 gives six lines from 0 to 500.
	/// </summary>
	private static int GetGridDistanceFromMaxCount(int maxCount)
	{
		if (maxCount < 10) return 1;
		if (maxCount < HorOffset) return 5;
		if (maxCount < 100) return 10;
		if (maxCount < 300) return HorOffset;
		if (maxCount < 1000) return 100;
		if (maxCount < 10000) return 1000;
		return 5000;
	}

	#endregion Public methods
}
