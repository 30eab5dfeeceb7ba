/*
 * Shows a people-counting report as up to three column charts (PrimaryChart, InOutChart,
 * InsideChart) in grid rows whose heights follow the report type chosen in ReportTypeComboBox.
 * UpdateChart gives each chart a new date-time X axis for the chosen bucket size. It also stores
 * the bucket count and the label width, which the Interval property turns into a label step. Each
 * axis binds its Interval to this control, and SizeChangedHandler raises PropertyChanged so the
 * step is recomputed when the width changes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using PeopleCounting.Client.GUI.Report;

[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
public partial class PeopleCountingReportView : UserControl, INotifyPropertyChanged
{
    private PcReportType _ReportTypeIndex;
    public PcReportType ReportTypeIndex
    {
        get => _ReportTypeIndex;
        private set => _ReportTypeIndex = value;
    }

    /// <summary>
    /// Number of buckets in the current time range, set by UpdateChart; with the initial values 1
    /// and 80, Interval is 80 divided by the chart width, truncated and at least 1.
    /// </summary>
    private int _IntervalBase = 1;
    /// <summary>
    /// Pixel width allowed per axis label, reset by UpdateChart for each bucket size.
    /// </summary>
    private int _maxDimensionWidth = 80;

    public PeopleCountingReportView()
    {
        InitializeComponent();

        // The print button is wired here to the export handler, so a click raises ReportRequested.
        PrintButton.Click += ButtonSave_Click;

        // The items must exist before SetDefaultValue, which reads the first one.
        SetComboBoxItems();
        SetDefaultValue();
    }

    /// <summary>
    /// Raised with a base file name and a file-dialog filter; nothing happens when there are no
    /// subscribers.
    /// </summary>
    public event Action<string, string> ReportRequested;

    public UserControl PresentationControl
    {
        get { return this; }
    }

    private void ButtonSave_Click(object sender, RoutedEventArgs e)
    {
        // The filter lists description|pattern pairs for CSV, Excel and JPEG.
        ExportFile("Report", "CSV documents (*.csv)|*.csv|" + "Excel files (*.xlsx)|*.xlsx|" + "JPEG Image file(*.jpg)|*.jpg");
        TryChangeSelectedItem();
    }

    public int Interval
    {
        get
        {
            int value;

            // Before layout the width is 0, so the step falls back to 1 instead of dividing by
            // zero.
            if (PrimaryChart.ActualWidth > 0)
            {
                // Step = buckets × pixels per label ÷ chart width, truncated. For example, 24
                // hourly buckets × 90 px on a 540 px chart gives 4, so every fourth hour is
                // labelled.
                value = (int)(_IntervalBase * _maxDimensionWidth / PrimaryChart.ActualWidth);
            }
            else
            {
                value = 1;
            }

            // A wide chart or a short range gives less than 1, e.g. 24 × 90 / 3000 = 0.72,
            // truncated to 0 and raised to 1.
            if (value < 1)
            {
                value = 1;
            }

            return value;
        }
    }

    /// <summary>
    /// Switches the selection to the other of the first two items ((0+1)%2 = 1, (1+1)%2 = 0,
    /// (2+1)%2 = 1) and runs the layout handler. It then restores the original index and runs the
    /// handler again, so the rows end up laid out for the current type.
    /// </summary>
    private void TryChangeSelectedItem()
    {
        int tempIndex = ReportTypeComboBox.SelectedIndex;
        int newIndex = tempIndex + 1;
        newIndex %= 2;

        ReportTypeComboBox.SelectedIndex = newIndex;
        // The handler is called directly with null event args, so it must not read its
        // SelectionChangedEventArgs.
        ReportTypeComboBox_OnSelectionChanged(ReportTypeComboBox, null);
        ReportTypeComboBox.SelectedIndex = tempIndex;
        ReportTypeComboBox_OnSelectionChanged(ReportTypeComboBox, null);
    }

    private void ExportFile(string fileName, string filter)
    {
        // Copying the delegate to a local before the null check keeps a handler removed in between
        // from causing a null dereference.
        var dialog = ReportRequested;
        dialog?.Invoke(fileName, filter);
    }

    /// <summary>
    /// Star rows share the height equally and a zero-height row hides its chart. All shows three
    /// rows, InOut the top two and Inside only the bottom one.
    /// </summary>
    private void ReportTypeComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var cb = (ComboBox)sender;
        var item = (ReportTypeItem)cb.SelectedItem;
        // An empty selection yields a null item, and the layout is then left as it is.
        if (item == null) return;
        ReportTypeIndex = item.Value;
        switch (ReportTypeIndex)
        {
            case PcReportType.All:
                {
                    TopRow.Height = new GridLength(1, GridUnitType.Star);
                    MiddleRow.Height = new GridLength(1, GridUnitType.Star);
                    BottomRow.Height = new GridLength(1, GridUnitType.Star);
                    break;
                }
            case PcReportType.InOut:
                {
                    TopRow.Height = new GridLength(1, GridUnitType.Star);
                    MiddleRow.Height = new GridLength(1, GridUnitType.Star);
                    BottomRow.Height = new GridLength(0);
                    break;
                }
            case PcReportType.Inside:
                {
                    TopRow.Height = new GridLength(0);
                    MiddleRow.Height = new GridLength(0);
                    BottomRow.Height = new GridLength(1, GridUnitType.Star);
                    break;
                }
        }
    }

    private void PrintButton_Click(object sender, RoutedEventArgs e)
    {
        var pd = new PrintDialog();
        // ShowDialog returns a nullable bool, so both false and null cancel printing.
        if (pd.ShowDialog() != true) return;
        Size size;
        // When InOutChart is less than 0.1 high, the print size is taken from PrimaryChart
        // instead.
        if (Math.Abs(InOutChart.ActualHeight) < 0.1)
            size = new Size(PrimaryChart.ActualWidth, PrimaryChart.ActualHeight);
        else
            size = new Size(InOutChart.ActualWidth, InOutChart.ActualHeight);

        var doc = new PrintableDocuments(pd, size, ReportTypeIndex, InOutChart, InsideChart, PrimaryChart);
        doc.PrintReport();
        TryChangeSelectedItem();
    }

    /// <summary>
    /// OnlyIn and OnlyOut reduce the choice to the single count chart, and Default restores all
    /// three types. Any other variant keeps the current items and selection.
    /// </summary>
    public void SetPcVariant(Gardalor.Analysis.TrackerNS.PeopleCountingVariant pcVariantForAllChannels)
    {
        switch (pcVariantForAllChannels)
        {
            case Gardalor.Analysis.TrackerNS.PeopleCountingVariant.OnlyIn:
            case Gardalor.Analysis.TrackerNS.PeopleCountingVariant.OnlyOut:
                // Clearing first is needed because Add and SetComboBoxItems only append.
                ReportTypeComboBox.Items.Clear();
                ReportTypeComboBox.Items.Add(new ReportTypeItem
                {
                    Text = Localization.Strings.Plugins.PeopleCounting.GUI.Report.CountChart,
                    Value = PcReportType.InOut
                });
                // Selects the only remaining item, so ReportTypeIndex becomes InOut.
                SetDefaultValue();
                break;
            case Gardalor.Analysis.TrackerNS.PeopleCountingVariant.Default:
                ReportTypeComboBox.Items.Clear();
                SetComboBoxItems();
                SetDefaultValue();
                break;
        }
    }

    /// <summary>
    /// index picks the bucket size: 0 minutes, 1 hours, 2 days, 3 weeks, and any other value 30-day
    /// months, matching GetIntervalByIndex.
    /// </summary>
    public void UpdateChart(int index, DateTime realStart, DateTime realEnd)
    {
        // After conversion to local time, both bounds move back by half a bucket (30 minutes for
        // hourly buckets), so the span between them stays the real range.
        var start = realStart.ToLocalTime() - TimeSpan.FromSeconds(GetIntervalByIndex(index).TotalSeconds * 0.5d);
        var end = realEnd.ToLocalTime() - TimeSpan.FromSeconds(GetIntervalByIndex(index).TotalSeconds * 0.5d);
        // Whole seconds in the range, later divided down to a bucket count with integer
        // truncation; a 90-minute range in hourly mode gives 1.
        var timeSpan = (int)(end - start).TotalSeconds;
        DateTimeIntervalType interval;
        string format;
        int maxDimensionWidth;
        switch (index)
        {
            case 0:
                interval = DateTimeIntervalType.Minutes;
                format = "HH:mm";
                maxDimensionWidth = timeSpan / 60;
                _maxDimensionWidth = 70;
                break;
            case 1:
                interval = DateTimeIntervalType.Hours;
                // For en-US a backslash escapes the first character of the hour label so the
                // format treats it as a literal; other languages append the label unescaped.
                format = Localization.LocalizationManager.Instance.CurrentLanguage.Name == "en-US" ?
                    @"H\" + Localization.Strings.GUI.Tracker.MainWindowPC.HourLabel + " d MMM" :
                    @"H" + Localization.Strings.GUI.Tracker.MainWindowPC.HourLabel + " d MMM";
                maxDimensionWidth = timeSpan / 60 / 60;
                _maxDimensionWidth = 90;
                break;
            case 2:
                interval = DateTimeIntervalType.Days;
                format = "d MMM";
                maxDimensionWidth = timeSpan / 60 / 60 / 24;
                _maxDimensionWidth = 80;
                break;
            case 3:
                interval = DateTimeIntervalType.Weeks;
                format = "d";
                maxDimensionWidth = timeSpan / 60 / 60 / 24 / 7;
                _maxDimensionWidth = 90;
                break;
            default:
                interval = DateTimeIntervalType.Months;
                format = "d";
                maxDimensionWidth = timeSpan / 60 / 60 / 24 / 30;
                _maxDimensionWidth = 90;
                break;
        }
        // Stored so that Interval can derive the label step from the bucket count.
        _IntervalBase = maxDimensionWidth;
        ((ColumnSeries)PrimaryChart.Series[0]).IndependentAxis = CreateDateTimeAxis(interval, format, start, end, false);
        ((ColumnSeries)InOutChart.Series[0]).IndependentAxis = CreateDateTimeAxis(interval, format, start, end, false);
        ((ColumnSeries)InsideChart.Series[0]).IndependentAxis = CreateDateTimeAxis(interval, format, start, end, false);
    }

    private DateTimeAxis CreateDateTimeAxis(DateTimeIntervalType interval, string format, DateTime start, DateTime end, bool hideLabels)
    {
        var axis = new DateTimeAxis
        {
            IntervalType = interval,
            Orientation = AxisOrientation.X,
            Location = AxisLocation.Bottom,
            Minimum = start,
            Maximum = end
        };
        // The binding has no explicit source, so it resolves Interval on DataContext, which is set
        // to this control below.
        axis.SetBinding(DateTimeAxis.IntervalProperty, new System.Windows.Data.Binding("Interval"));
        var style = new Style { TargetType = typeof(DateTimeAxisLabel) };
        axis.AxisLabelStyle = style;
        // Labels use the format as {0:format}, e.g. {0:HH:mm}; when labels are hidden the string
        // format is empty.
        if (!hideLabels)
            axis.AxisLabelStyle.Setters.Add(new Setter
            {
                Property = DateTimeAxisLabel.StringFormatProperty,
                Value = "{0:" + format + "}"
            });
        else
            axis.AxisLabelStyle.Setters.Add(new Setter
            {
                Property = DateTimeAxisLabel.StringFormatProperty,
                Value = ""
            });
        axis.DataContext = this;
        return axis;
    }

    /// <summary>
    /// SetDefaultValue selects index 0, so the order here makes All the default type.
    /// </summary>
    private void SetComboBoxItems()
    {
        ReportTypeComboBox.Items.Add(new ReportTypeItem
        {
            Text = Localization.Strings.Plugins.PeopleCounting.GUI.Report.AllCharts,
            Value = PcReportType.All
        });

        ReportTypeComboBox.Items.Add(new ReportTypeItem
        {
            Text = Localization.Strings.Plugins.PeopleCounting.GUI.Report.CountChart,
            Value = PcReportType.InOut
        });

        ReportTypeComboBox.Items.Add(new ReportTypeItem
        {
            Text = Localization.Strings.Plugins.PeopleCounting.GUI.Report.InsideChartLabel,
            Value = PcReportType.Inside
        });
    }

    private void SetDefaultValue()
    {
        ReportTypeComboBox.SelectedIndex = 0;
        // Assumes at least one item; with an empty combo box the cast gives null and reading Value
        // throws.
        ReportTypeIndex = ((ReportTypeItem)ReportTypeComboBox.SelectedItem).Value;
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged(string propertyName)
    {
        // Copied to a local for the same reason as in ExportFile.
        PropertyChangedEventHandler handler = PropertyChanged;
        handler?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Raising a change for Interval makes each axis binding re-read the step for the new width.
    /// </summary>
    private void SizeChangedHandler(object sender, SizeChangedEventArgs e)
    {
        OnPropertyChanged(nameof(Interval));
    }

    /// <summary>
    /// Nominal length of one bucket per index, used by UpdateChart for the half-bucket shift;
    /// months count as 30 days.
    /// </summary>
    private static TimeSpan GetIntervalByIndex(int index)
    {
        switch (index)
        {
            case 0:
                return TimeSpan.FromMinutes(1);
            case 1:
                return TimeSpan.FromHours(1);
            case 2:
                return TimeSpan.FromDays(1);
            case 3:
                return TimeSpan.FromDays(7);
            default:
                return TimeSpan.FromDays(30);
        }
    }
}
