/*
 * Backs the report period picker and the export button. Each change to the start or end time
 * re-runs the period checks. The result is shown through StepDescription and
 * IsInvalidIntervalDateTime. The export command does no work of its own and only raises
 * ExportRequested for whoever subscribes.
 */
using System;
using Localization;
using Strings = Localization.Strings;
using System.Windows.Input;
using Gardalor.GUI;
using GUISDK.Helpers;
using GUISDK.Controls;

class ReportViewModel : BaseViewModel
{
    private readonly ICommand _exportCommand;
   
    public ReportViewModel()
    {
        _exportCommand = new RelayCommand(ExportCommandExecuted);

        // The end is rounded down to the current hour and the start is set one day earlier; for
        // example, 14:37 gives yesterday 14:00 to today 14:00. Setting the end first briefly
        // validates against a default start, and the start setter then recalculates.
        var now = DateTime.Now;
        LocalEndTime = new DateTime(now.Year, now.Month, now.Day, now.Hour,0,0);
        LocalStartTime = LocalEndTime.AddDays(-1);
    }

    public DateTime LocalStartTime
    {
        get { return NotifyPropertyGet(() => LocalStartTime); }
        set
        {
            NotifyPropertySet(() => LocalStartTime, value);
            RefreshTimeDescription();
        }
    }

    public DateTime LocalEndTime
    {
        get { return NotifyPropertyGet(() => LocalEndTime); }
        set
        {
            NotifyPropertySet(() => LocalEndTime, value);
            RefreshTimeDescription();
        }
    }

    public bool IsReportCreated
    {
        get { return NotifyPropertyGet(() => IsReportCreated); }
        set { NotifyPropertySet(() => IsReportCreated, value); }
    }

    public string StepDescription
    {
        get { return NotifyPropertyGet(() => StepDescription); }
        set { NotifyPropertySet(() => StepDescription, value); }
    }

    public bool IsInvalidIntervalDateTime
    {
        get { return NotifyPropertyGet(() => IsInvalidIntervalDateTime); }
        set { NotifyPropertySet(() => IsInvalidIntervalDateTime, value); }
    }

    public ICommand ExportCommand
    {
        get { return _exportCommand; }
    }

    public event Action ExportRequested;

    private void ExportCommandExecuted(object obj)
    {
        ExportRequested?.Invoke();
    }     

    private void RefreshTimeDescription()
    {
        // Only the period checks are called here, so the zone count of 0 plays no part.
        var dateValidator = new ReportPeriodValidator(LocalStartTime, LocalEndTime, 0);

        if (dateValidator.IsStartAfterEnd())
        {
            // A reversed period is flagged as invalid.
            StepDescription = string.Empty;
            IsInvalidIntervalDateTime = true;
            return;
        }

        if (dateValidator.IsStepInvalid())
        {
            StepDescription = Strings.Plugins.ShelfFullness.Report.MessageStepError;
            IsInvalidIntervalDateTime = true;
            return;
        }

        var timeSpan = LocalEndTime - LocalStartTime;
        // Periods of 24 hours or less, including exactly 24, get the hourly description; 25 hours
        // gets the daily one.
        var isHoursInterval = timeSpan.TotalHours <= 24;

        StepDescription = isHoursInterval
           ? Strings.Plugins.ShelfFullness.Report.HourStepDescription
           : Strings.Plugins.ShelfFullness.Report.DayStepDescription;
        IsInvalidIntervalDateTime = false;
    }
}
