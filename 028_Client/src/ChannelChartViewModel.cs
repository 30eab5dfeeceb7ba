/*
 * Holds the display settings for one channel's fullness chart: the captions, the threshold, the
 * axis step sizes and the no-data and all-full flags. Every property is read and written through
 * the BaseViewModel NotifyPropertyGet and NotifyPropertySet pair. The constructor fixes the X-axis
 * unit and step and the Y-axis caption once. Afterwards only MaxValueY reshapes the chart, by
 * recomputing the Y step each time it is set.
 */
using System.Collections.Generic;
using System.Windows.Controls.DataVisualization.Charting;
using GUISDK.Helpers;
using Localization;
using Strings = Localization.Strings;
using ShelfFullness.Common;

class ChannelChartViewModel : BaseViewModel
{
    /// <summary>
    /// Only Hours and Days have an entry, each with a step of 1, so any other interval type passed
    /// to the constructor throws KeyNotFoundException when the step is looked up.
    /// </summary>
    readonly Dictionary<DateTimeIntervalType, int> _intervalNumberXdict = new Dictionary<DateTimeIntervalType, int>
                                                                                {
                                                                                    { DateTimeIntervalType.Hours , 1 },
                                                                                    { DateTimeIntervalType.Days , 1 }
                                                                                };

    public ChannelChartViewModel(string channelName, string shelfName, Threshold threshold, DateTimeIntervalType intervalType )
    {
        ChannelName = $"{channelName},";
        ShelfName = shelfName;
        Threshold = threshold;
        IntervalTypeX = intervalType;
        IntervalX = _intervalNumberXdict[IntervalTypeX];
        // A Y step of 10 stays in force until MaxValueY is set to 30 or less.
        IntervalY = 10;
        LabelY = Strings.Plugins.ShelfFullness.Report.Minutes;

        // Day-based charts label the Y axis in hours; every other accepted type keeps the minutes
        // label.
        if (intervalType == DateTimeIntervalType.Days)
        {
            LabelY = Strings.Plugins.ShelfFullness.Report.Hours;
        }
    }

    public string ChannelName
    {
        get { return NotifyPropertyGet(() => ChannelName); } 
        private set { NotifyPropertySet(() => ChannelName, value); } 
    }

    public string ShelfName
    {
        get { return NotifyPropertyGet(() => ShelfName); }
        private set { NotifyPropertySet(() => ShelfName, value); }
    }

    public string LabelY
    {
        get { return NotifyPropertyGet(() => LabelY); }
        private set { NotifyPropertySet(() => LabelY, value); }
    }

    public Threshold Threshold
    {
        get { return NotifyPropertyGet(() => Threshold); }
        private set { NotifyPropertySet(() => Threshold, value); }
    }

    public bool IsAllTimeFull
    {
        get { return NotifyPropertyGet(() => IsAllTimeFull); } 
        set { NotifyPropertySet(() => IsAllTimeFull, value); } 
    }  

    public bool IsNoDataForPeriod
    {
        get { return NotifyPropertyGet(() => IsNoDataForPeriod); } 
        set { NotifyPropertySet(() => IsNoDataForPeriod, value); } 
    }
    #region IntervalX

    public DateTimeIntervalType IntervalTypeX
    {
        get { return NotifyPropertyGet(() => IntervalTypeX); }
        private set { NotifyPropertySet(() => IntervalTypeX, value); }
    }
 
    public int IntervalX
    {
        get { return NotifyPropertyGet(() => IntervalX); }
        private set { NotifyPropertySet(() => IntervalX, value); }
    }
    #endregion

    #region IntervalY

    public int IntervalY
    {
        get { return NotifyPropertyGet(() => IntervalY); } 
        private set { NotifyPropertySet(() => IntervalY, value); } 
    }

    public float MaxValueY
    {
        get { return NotifyPropertyGet(() => MaxValueY); }
        set
        {
            NotifyPropertySet(() => MaxValueY, value);
            RecalculateIntervalY();
        }
    }

    /// <summary>
    /// For a maximum of 30 or less, the step is a third of the maximum, truncated and never below
    /// 1: 30 gives 10, 7.5 gives 2 and 2 gives 1. Above 30 the previous step is kept.
    /// </summary>
    private void RecalculateIntervalY()
    {
        if (MaxValueY <= 30)
        {
            var intervalY = (int) (MaxValueY / 3);
            IntervalY = intervalY > 0 ? intervalY : 1;
        }
    }

    #endregion
}
