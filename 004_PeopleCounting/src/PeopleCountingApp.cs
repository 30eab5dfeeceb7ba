using System.Windows;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class PeopleCountingApp : Application
{
    /// <summary>
    /// Loads the resources declared in App.xaml.
    /// </summary>
    public PeopleCountingApp()
    {
        this.InitializeComponent();
    }
}
