using System.Threading.Tasks;
using PlateRecognition.Common.Export;
using PlateRecognition.Report.Parking.Counting;

namespace PlateRecognition.Client.Report.Parking.Counting
{
    /// <summary>Writes the counting report's steps (cars in and out) to a CSV or Excel file through 070's exporter.</summary>
    internal class ParkingCountingReportExporter
    {
        public Task ExportReportAsync(ParkingCountingReportData data, ReportExportFormat format, string path)
        {
            return Task.Run(() =>
            {
                var export = new AutoVPRSExportCsvAndXls<ParkingCountingGeneralRecord>(data.GeneralRecords, false);
                if (format == ReportExportFormat.Xlsx)
                    export.ExportXlsToFile(path);
                else
                    export.ExportCsvToFile(path);
            });
        }
    }
}
