namespace PlateRecognition.Client.Report.Parking.Counting
{
    /// <summary>The save dialog's filter index: 1 csv, 2 xlsx (BaseParkingCountingReport casts FilterIndex to it).</summary>
    internal enum ReportExportFormat
    {
        Csv = 1,
        Xlsx = 2
    }
}
