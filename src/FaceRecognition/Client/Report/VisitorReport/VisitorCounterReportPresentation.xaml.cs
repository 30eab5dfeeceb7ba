/*
 * Code-behind for a WPF user control that loads its XAML layout on construction and hands itself
 * out as its presentation control.
 */
using System.Windows.Controls;
using GUISDK.Controls;
using GUISDK.Behaviours;

namespace FaceRecognition.Client.Report.VisitorReport
{
    public partial class VisitorCounterReportPresentation : UserControl
    {
        public VisitorCounterReportPresentation()
        {
            InitializeComponent();
        }

        public UserControl PresentationControl
        {
            get { return this; }
        }
    }
}
