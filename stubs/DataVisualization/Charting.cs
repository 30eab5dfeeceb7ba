// Stands in for the WPF Toolkit's chart controls (System.Windows.Controls.DataVisualization.Toolkit, not served): the charts, series and axes hold what the reports give them; nothing is drawn.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Controls.DataVisualization;

namespace System.Windows.Controls.DataVisualization.Charting
{
    public interface ISeries
    {
    }

    public enum AxisOrientation { None, X, Y }

    public enum AxisLocation { Auto, Left, Top, Right, Bottom }

    public enum DateTimeIntervalType { Auto, Milliseconds, Seconds, Minutes, Hours, Days, Weeks, Months, Years }

    /// <summary>A chart: its title and its series (the XAML's children).</summary>
    [ContentProperty("Series")]
    public class Chart : Control
    {
        private readonly Collection<ISeries> _series = new Collection<ISeries>();

        public Collection<ISeries> Series { get { return _series; } }

        public Collection<Axis> Axes { get; } = new Collection<Axis>();

        public object Title { get; set; }

        /// <summary>The styles of the data points, one a point in turn (the visitor report's pies).</summary>
        public ResourceDictionaryCollection Palette { get; set; }
    }

    /// <summary>A series of data points: the items and the paths of their values.</summary>
    public abstract class DataPointSeries : Control, ISeries
    {
        public IEnumerable ItemsSource { get; set; }

        public string DependentValuePath { get; set; }

        public string IndependentValuePath { get; set; }

        public object Title { get; set; }
    }

    /// <summary>Bars over an independent axis.</summary>
    public class ColumnSeries : DataPointSeries
    {
        public Axis IndependentAxis { get; set; }

        public Axis DependentRangeAxis { get; set; }
    }

    /// <summary>Points joined by a line.</summary>
    public class LineSeries : DataPointSeries
    {
    }

    public abstract class Axis : Control
    {
        public AxisOrientation Orientation { get; set; }

        public AxisLocation Location { get; set; }

        public Style AxisLabelStyle { get; set; }

        public bool ShowGridLines { get; set; }
    }

    /// <summary>A time axis from Minimum to Maximum, a label every Interval units of IntervalType.</summary>
    public class DateTimeAxis : Axis
    {
        public static readonly DependencyProperty IntervalProperty =
            DependencyProperty.Register("Interval", typeof(double?), typeof(DateTimeAxis), new PropertyMetadata(null));

        public double? Interval
        {
            get { return (double?)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

        // Dependency properties, as the toolkit's: 009's queue report view binds them.
        public static readonly DependencyProperty IntervalTypeProperty =
            DependencyProperty.Register("IntervalType", typeof(DateTimeIntervalType), typeof(DateTimeAxis), new PropertyMetadata(DateTimeIntervalType.Auto));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(DateTime?), typeof(DateTimeAxis), new PropertyMetadata(null));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(DateTime?), typeof(DateTimeAxis), new PropertyMetadata(null));

        public DateTimeIntervalType IntervalType
        {
            get { return (DateTimeIntervalType)GetValue(IntervalTypeProperty); }
            set { SetValue(IntervalTypeProperty, value); }
        }

        public DateTime? Minimum
        {
            get { return (DateTime?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public DateTime? Maximum
        {
            get { return (DateTime?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
    }

    /// <summary>A time axis' label: its date shown through StringFormat.</summary>
    public class DateTimeAxisLabel : Control
    {
        public static readonly DependencyProperty StringFormatProperty =
            DependencyProperty.Register("StringFormat", typeof(string), typeof(DateTimeAxisLabel), new PropertyMetadata(null));

        public string StringFormat
        {
            get { return (string)GetValue(StringFormatProperty); }
            set { SetValue(StringFormatProperty, value); }
        }
    }
}
