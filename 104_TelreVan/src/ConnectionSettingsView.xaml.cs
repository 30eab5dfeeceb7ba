/*
 * Code-behind that only loads the connection settings view's XAML content.
 */
using System.Windows;
using System.Windows.Controls;

public partial class ProWatchConnectionSettingsView : UserControl
{
    #region Constructor

    public ProWatchConnectionSettingsView()
    {
        InitializeComponent();
    }

    #endregion
}
