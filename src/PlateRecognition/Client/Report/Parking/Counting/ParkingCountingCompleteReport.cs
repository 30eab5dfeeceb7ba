/*
 * Binds the shared counting report to one plugin GUID and title key; PluginId repeats the GUID
 * given in ReportAttachToPlugin.
 */
using System;
using Gardalor.GUI.Reports;
using Localization;

namespace PlateRecognition.Client.Report.Parking.Counting
{
    [ReportAttachToPlugin("B102C212-4E53-3BA0-83A3-E761274BCBA9")]
    [ReportLocalizedName("AutoVPRSPlugin.Reports.CountingReportCompleteTitle")]
    internal class ParkingCountingCompleteReport : BaseParkingCountingReport
    {
        public override Guid PluginId => new Guid("B102C212-4E53-3BA0-83A3-E761274BCBA9");
    }
}
