/*
 * View model for one person's one-day chart. BuildIndividualReport takes a report item, sets a
 * time scale from the item's date to one day later with a one-hour label step, and copies the
 * person's face record and in-zone intervals into bindable properties. Every setter is private, so
 * the chart changes only through that method.
 */
namespace FaceRecognition.Client.Report
{
    using FaceRecognition.Client.Report.WorkTimeTrackingReport;
    using FaceRecognition.Common;
    using FaceRecognition.Events;

    using GUISDK;
    using GUISDK.Helpers;

    /// <summary>
    /// Модель данных индивидуального отчета.
    /// </summary>
    internal class WorkTimeIndividualReportVm : BaseViewModel
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        public WorkTimeIndividualReportVm()
        {
            // Created once; BuildIndividualReport clears and refills this same collection, so
            // views bound to it keep their binding.
            this.IntervalsInZone = new ObservableRangeCollection<WorkTimeIntervalsInZone>();
        }

        /// <summary>
        /// Заголовок в графике.
        /// </summary>
        public System.DateTime CurrentDay { get => this.NotifyPropertyGet(() => this.CurrentDay); private set => this.NotifyPropertySet(() => this.CurrentDay, value); }

        /// <summary>
        /// Запись базы данных лиц.
        /// </summary>
        public FaceRecord FaceRecord { get => this.NotifyPropertyGet(() => this.FaceRecord); private set => this.NotifyPropertySet(() => this.FaceRecord, value); }

        /// <summary>
        /// Интервал осей.
        /// </summary>
        public long AxisesLabelsIntervalTicks { get => this.NotifyPropertyGet(() => this.AxisesLabelsIntervalTicks); private set => this.NotifyPropertySet(() => this.AxisesLabelsIntervalTicks, value); }

        /// <summary>
        /// Начало шкалы в тиках.
        /// </summary>
        public long MinTimeLocalTicks { get => this.NotifyPropertyGet(() => this.MinTimeLocalTicks); private set => this.NotifyPropertySet(() => this.MinTimeLocalTicks, value); }

        /// <summary>
        /// Конец шкалы в тиках.
        /// </summary>
        public long MaxTimeLocalTicks { get => this.NotifyPropertyGet(() => this.MaxTimeLocalTicks); private set => this.NotifyPropertySet(() => this.MaxTimeLocalTicks, value); }

        /// <summary>
        /// Интревалы секций по дням.
        /// </summary>
        public ObservableRangeCollection<WorkTimeIntervalsInZone> IntervalsInZone { get => this.NotifyPropertyGet(() => this.IntervalsInZone); private set => this.NotifyPropertySet(() => this.IntervalsInZone, value); }

        /// <summary>
        /// Построчить индивидуальный отчет.
        /// </summary>
        public void BuildIndividualReport(WorkTimeTrackingReportItemVm item)
        {
            // The scale starts exactly at LocalDate as given and ends 24 hours later.
            this.CurrentDay = item.LocalDate;

            var max = this.CurrentDay.AddDays(1);
            var min = this.CurrentDay;

            // Resetting first widens the range to 0..long.MaxValue, so each following assignment
            // keeps Min below Max; example: moving from a later day to an earlier one would
            // otherwise set the new Max below the old Min for a moment.
            this.ClearChart();
            this.MaxTimeLocalTicks = max.Ticks;
            this.MinTimeLocalTicks = min.Ticks;
            // A one-hour step gives 24 labels over the day.
            this.AxisesLabelsIntervalTicks = System.TimeSpan.FromHours(1).Ticks;
            this.FaceRecord = item.FaceRecord;

            this.IntervalsInZone.Clear();
            this.IntervalsInZone.AddRange(item.FaceInZoneIntervals);
        }

        private void ClearChart()
        {
            // These extreme values exist only between the reset and the new assignments that
            // BuildIndividualReport makes right after.
            this.AxisesLabelsIntervalTicks = long.MaxValue;
            this.MaxTimeLocalTicks = long.MaxValue;
            this.MinTimeLocalTicks = 0;
        }
    }
}
