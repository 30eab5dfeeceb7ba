namespace FaceRecognition.Client.Report.WorkTimeTrackingReport
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for WorkTimeTrackingReportPresentation.xaml
    /// </summary>
    internal partial class WorkTimeTrackingReportPresentation : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WorkTimeTrackingReportPresentation"/> class.
        /// </summary>
        public WorkTimeTrackingReportPresentation()
        {
            this.InitializeComponent();
        }
    }
}
