public partial class ClientApplication : System.Windows.Application {
    /// <summary>
    /// InitializeComponent loads the application's XAML-defined resources and settings.
    /// </summary>
    public ClientApplication() {
        InitializeComponent();
    }
}
