using System;
using System.Linq;
using GUISDK;
using GUISDK.Helpers;
using PlateRecognition.Report.Parking.Counting;

namespace PlateRecognition.Client.Report.Parking.Counting
{
    /// <summary>The counting report's rows: cars in and out per chart step, and the cars in the zones after each change.</summary>
    internal class ParkingCountingReportPresentationVm : BaseViewModel
    {
        public ParkingCountingReportPresentationVm()
        {
            GeneralItems = new ObservableRangeCollection<ParkingCountingGeneralReportItemVm>();
            DetailedItems = new ObservableRangeCollection<ParkingCountingDetailedReportItemVm>();
        }

        public ObservableRangeCollection<ParkingCountingGeneralReportItemVm> GeneralItems { get; }
        public ObservableRangeCollection<ParkingCountingDetailedReportItemVm> DetailedItems { get; }

        public DateTime DateTimeBeginLocal
        {
            get => NotifyPropertyGet(() => DateTimeBeginLocal);
            private set => NotifyPropertySet(() => DateTimeBeginLocal, value);
        }

        public DateTime DateTimeEndLocal
        {
            get => NotifyPropertyGet(() => DateTimeEndLocal);
            private set => NotifyPropertySet(() => DateTimeEndLocal, value);
        }

        /// <summary>Rows are built on the calling thread; the bound collections are swapped on the UI thread.</summary>
        public void FillReportResult(ParkingCountingReportData data, ChartStep chartStep, DateTime dateTimeBeginUtc, DateTime dateTimeEndUtc)
        {
            var generalItems = data.GeneralRecords.Select(r => new ParkingCountingGeneralReportItemVm(r, chartStep)).ToList();
            var detailedItems = data.CompactRecords.Select(r => new ParkingCountingDetailedReportItemVm(r)).ToList();

            Invoking.InvokeIfRequired(() =>
            {
                DateTimeBeginLocal = dateTimeBeginUtc.ToLocalTime();
                DateTimeEndLocal = dateTimeEndUtc.ToLocalTime();
                GeneralItems.Clear();
                GeneralItems.AddRange(generalItems);
                DetailedItems.Clear();
                DetailedItems.AddRange(detailedItems);
            });
        }
    }
}
