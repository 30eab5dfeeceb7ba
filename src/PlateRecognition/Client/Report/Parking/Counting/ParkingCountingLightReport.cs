/*
 * Binds the shared counting report to a second plugin GUID and title key; all of its behaviour
 * comes from BaseParkingCountingReport.
 */
using System;
using Gardalor.GUI.Reports;
using Localization;

namespace PlateRecognition.Client.Report.Parking.Counting
{
    [ReportLocalizedName("AutoVPRSPlugin.Reports.CountingReportLightTitle")]
    [ReportAttachToPlugin("5E779E1C-6AC9-4561-A004-1F4B11760B31")]
    internal class ParkingCountingLightReport : BaseParkingCountingReport
    {
        public override Guid PluginId => new Guid("5E779E1C-6AC9-4561-A004-1F4B11760B31");
    }
}
