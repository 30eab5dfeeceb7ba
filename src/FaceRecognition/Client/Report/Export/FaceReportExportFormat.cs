/*
 * Report export formats, numbered from 1, so 0 matches no member.
 */
namespace FaceRecognition.Client.Report.Export
{
    internal enum FaceReportExportFormat
    {
        Pdf = 1,
        Csv = 2,
        Xls = 3
    }
}
