using System.Windows;
using System.Windows.Controls;

public partial class ConnectionSettingsView : UserControl
{
    #region Constructor

    /// <summary>
    /// Required for the generated XAML to build the control's content.
    /// </summary>
    public ConnectionSettingsView()
    {
        InitializeComponent();
    }

    #endregion
}
