public partial class CrowdCounterApp : System.Windows.Application {
    
    public CrowdCounterApp() {
        // Loads the application's markup-defined part before it is used.
        this.InitializeComponent();
    }
}
