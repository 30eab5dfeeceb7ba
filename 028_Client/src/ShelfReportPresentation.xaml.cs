/*
 * Code-behind for a user control whose View property returns the control itself.
 */
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Interaction logic for ShelfReportPresentation.xaml
/// </summary>
public partial class ShelfReportPresentation : UserControl
{
    public ShelfReportPresentation()
    {
        InitializeComponent();
    }

    public UserControl View
    {
        get { return this; }
    }
}
