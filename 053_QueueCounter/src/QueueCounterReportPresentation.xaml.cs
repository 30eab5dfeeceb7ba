/*
 * User control that loads its markup on construction; RootElement hands hosts the control itself
 * as a UserControl.
 */
using System.Windows.Controls;

public partial class QueueCounterReportPresentation : System.Windows.Controls.UserControl {
    public QueueCounterReportPresentation() {
        InitializeComponent();
    }
    public System.Windows.Controls.UserControl RootElement {
        get {
            return this;
        }
    }
}
