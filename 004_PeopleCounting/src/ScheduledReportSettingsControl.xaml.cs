/*
 * Backs a settings panel for scheduled people-counting reports. The user picks an aggregation unit
 * and a count; the control validates their product against the report period and builds the
 * settings object from it. Every property change goes through OnPropertyChanged, which raises
 * PropertyChanged for bindings and also ValidationChanged, which hosts receive through the
 * DataChanged interface event. The report period comes from saved settings in the constructor or
 * later from SetReportPeriod, and it is zero until one of them sets it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using Gardalor.ScheduledReports;
using Gardalor.ScheduledReports.Common;
using CommonTools.ScheduledReports;
using GUISDK;
using GUISDK.Validators;
using static Localization.Strings.Plugins.PeopleCounting;
using PeopleCounting.Common;
using ValidationResult = GUISDK.Validators.ValidationResult;

public partial class ScheduledReportSettingsControl : UserControl, IScheduledReportSettingsControl, INotifyPropertyChanged {
    private readonly ScheduledReportSettingsControlValidator _validator;

    private uint _aggregateTimeSpanCount;
    private PeriodType _periodType;

    private TimeSpan _reportTimeSpan;

    /// <summary>
    /// This returns null only while _validator is unset, which can happen only if bindings read it
    /// during InitializeComponent. Otherwise it is recomputed from the current period, unit and
    /// count on every read.
    /// </summary>
    public ValidationResult IntervalValidationResult {
        get {
            if (_validator == null) return null;
            return _validator.GetValidationResult(_reportTimeSpan, SelectedPeriodType,
                AggregateTimeSpanCount.ToString());
        }
    }

    public IEnumerable<PeriodType> PeriodTypes { get; } = (PeriodType[])Enum.GetValues(typeof(PeriodType));

    public PeriodType SelectedPeriodType {
        get => _periodType;
        set {
            _periodType = value;
            OnPropertyChanged(nameof(SelectedPeriodType));
            OnPropertyChanged(nameof(IntervalValidationResult));
        }
    }

    public Gardalor.ScheduledReports.IScheduledReportCapability Capability { get; } = new ScheduledReportCapability();

    public ScheduledReportSettingsControl(IScheduledReportSettings? settings) {
        InitializeComponent();
        _validator = new ScheduledReportSettingsControlValidator();
        // These defaults give a one-hour interval and are all that is set when settings are absent
        // or of another type. In that case the period stays zero until SetReportPeriod is called.
        AggregateTimeSpanCount = 1;
        SelectedPeriodType = PeriodType.Hour;
        if (!(settings is PeopleCountingScheduledReportSettings pcSettings)) return;
        _reportTimeSpan = pcSettings.Period != null ? pcSettings.Period.PeriodLength : TimeSpan.FromHours(1);
        AggregateTimeSpanCount = PeriodHelper.GetPeriodCount(pcSettings
            .AgregatePeriod);
        SelectedPeriodType = PeriodHelper.GetPeriodType(pcSettings
            .AgregatePeriod);
    }


    /// <summary>
    /// Only a Success status counts as valid; every error the validator reports uses InProgress.
    /// </summary>
    public bool AreSettingsValid => IntervalValidationResult.Status == ValidationStatus.Success;

    public event Action<IScheduledReportCapability> CapabilityChanged;

    public event Action ValidationChanged;

    bool IReportSettingsController.IsReady => AreSettingsValid;

    event Action IReportSettingsController.DataChanged { add { ValidationChanged += value; } remove { ValidationChanged -= value; } }

    public event PropertyChangedEventHandler PropertyChanged;

    public void SetReportPeriod(TimeSpan period) {
        _reportTimeSpan = period;
        OnPropertyChanged(nameof(IntervalValidationResult));
    }

    public uint AggregateTimeSpanCount {
        get => _aggregateTimeSpanCount;
        set {
            // Equal values return early, so no change or validation events are raised;
            // SelectedPeriodType has no such check.
            if (_aggregateTimeSpanCount == value) return;
            _aggregateTimeSpanCount = value;
            OnPropertyChanged(nameof(IntervalValidationResult));
            OnPropertyChanged(nameof(AggregateTimeSpanCount));
        }
    }

    public IScheduledReportSettings? GetReportSettings() {
        TimeSpan aggrPeriod;
        try {
            var unitTimeSpan = PeriodHelper.GetPeriodLength(SelectedPeriodType);
            aggrPeriod = PeriodHelper.MultiplyPeriod(
                AggregateTimeSpanCount, unitTimeSpan);
        } catch (Exception) {
            // A length that can't be computed becomes zero. The validator rejects these same
            // inputs, so AreSettingsValid is false for them.
            aggrPeriod = TimeSpan.Zero;
        }

        var scheduledReportSettings = new PeopleCountingScheduledReportSettings(aggrPeriod);
        return scheduledReportSettings;
    }

    private void IntervalNumber_OnPreviewTextInput(object sender, TextCompositionEventArgs e) {
        if (!(sender is TextBox textBox)) return;
        // A zero typed at the start is refused, so the count can't begin with zero. Only the last
        // typed character is checked for being a digit.
        if (e.Text == "0" && textBox.CaretIndex == 0)
            e.Handled = true;
        if (!char.IsDigit(e.Text, e.Text.Length - 1))
            e.Handled = true;
    }

    private void OnPropertyChanged(string propertyName) {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        OnValidationChanged();
    }

    private void OnValidationChanged() {
        ValidationChanged?.Invoke();
    }
}

internal class ScheduledReportSettingsControlValidator {
    public ValidationResult GetValidationResult(TimeSpan reportTimeSpan, PeriodType aggrPeriodType,
        string aggrPeriodCountSt) {
        TimeSpan aggrPeriod;
        try {
            var unitTimeSpan =
                PeriodHelper.GetPeriodLength(aggrPeriodType);
            aggrPeriod = PeriodHelper.MultiplyPeriod(
                uint.Parse(aggrPeriodCountSt), unitTimeSpan);
        } catch (Exception) {
            // If the count fails to parse or the unit has no length, an empty string gives an
            // empty-interval error and anything else gives a value error.
            return string.IsNullOrEmpty(aggrPeriodCountSt)
                ? new ValidationResult(ValidationStatus.InProgress, GUI.EmptyIntervalError)
                : new ValidationResult(ValidationStatus.InProgress, GUI.ValueError);
        }

        if (aggrPeriod > reportTimeSpan) {
            return new ValidationResult(ValidationStatus.InProgress, GUI.IntervalMoreThanReportPeriodError);
        } else if (aggrPeriod == TimeSpan.Zero) {
            return new ValidationResult(ValidationStatus.InProgress, GUI.ValueError);
        } else {
            var anyNotZero = aggrPeriod != TimeSpan.Zero && reportTimeSpan != TimeSpan.Zero;
            // For a one-day report with a one-hour aggregate this is 86400 / 3600 = 24 samples,
            // which must not exceed the settings' MaxValueCountOnChart.
            var samplesCountOnChart = (double)reportTimeSpan.TotalSeconds / aggrPeriod.TotalSeconds;
            var excessSamplesCount =
                samplesCountOnChart > PeopleCountingScheduledReportSettings.MaxValueCountOnChart;
            if (anyNotZero && excessSamplesCount)
                return new ValidationResult(ValidationStatus.InProgress,
                    GUI.IntervalLessThanReportPeriodError);
            else
                return new ValidationResult(ValidationStatus.Success, string.Empty);
        }
    }
}
