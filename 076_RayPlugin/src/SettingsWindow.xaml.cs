using System.Windows;

public partial class SettingsWindow : Window
{
    /// <summary>
    /// Loads the XAML, which declares catalogView, the control the processor binds to.
    /// </summary>
    public SettingsWindow()
    {
        InitializeComponent();
    }
}
