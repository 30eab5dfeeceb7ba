using System.Windows;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class ClientApplication : Application
{
    /// <summary>
    /// Loads the empty application definition from App.xaml.
    /// </summary>
    public ClientApplication()
    {
        InitializeComponent();
    }
}
