/*
 * Immutable snapshot of the counting report filter, produced by the settings view model and passed
 * to the background build. Dates stay in local time until ApplyFilter converts them to UTC,
 * gathers channels from ZoneIds and passes SelectedChartStep to the data generator and the
 * presentation.
 */
using System;
using System.Collections.Generic;
using PlateRecognition.Report.Parking.Counting;

namespace PlateRecognition.Client.Report.Parking.Counting
{
    internal class ParkingCountingReportFilterParams
    {
        public ParkingCountingReportFilterParams(IReadOnlyList<Guid> zoneIds, IReadOnlyList<Guid> groupsIds, DateTime dateTimeBeginLocal, DateTime dateTimeEndLocal,
            string filterPlateString, ChartStep selectedChartStep)
        {
            ZoneIds = zoneIds;
            GroupIds = groupsIds;
            DateTimeBeginLocal = dateTimeBeginLocal;
            DateTimeEndLocal = dateTimeEndLocal;
            FilterPlateString = filterPlateString;
            SelectedChartStep = selectedChartStep;
        }

        public IReadOnlyList<Guid> ZoneIds { get; }
        public IReadOnlyList<Guid> GroupIds { get; }
        public DateTime DateTimeBeginLocal { get; }
        public DateTime DateTimeEndLocal { get; }
        public string FilterPlateString { get; }
        public ChartStep SelectedChartStep { get; }
    }
}
