/*
 * Code-behind class for a XAML resource dictionary; its constructor adds no behaviour.
 */
using System.Windows;

namespace FaceRecognition.Client.Report.WorkTimeTrackingReport
{
    public class WorkTimeTrackingReportTableStyle : ResourceDictionary
    {
        public WorkTimeTrackingReportTableStyle()
        {
        }
    }
}
