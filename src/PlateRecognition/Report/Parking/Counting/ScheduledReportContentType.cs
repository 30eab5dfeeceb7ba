namespace PlateRecognition.Report.Parking.Counting
{
    /// <summary>
    /// What a scheduled plate report holds (PlateScheduledReportSettings, the report editor's choice). Only the plate numbers
    /// report is named: new settings take Standard (PlateScheduledReportSettings.GetDefaultSettings), the editor PlateNumbers,
    /// one value (the value chosen: a default report needing no parking zone, as the LannoNia client, which has none, makes it).
    /// </summary>
    public enum ScheduledReportContentType
    {
        PlateNumbers = 0,
        Standard = PlateNumbers
    }
}
