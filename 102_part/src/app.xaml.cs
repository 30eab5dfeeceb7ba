/*
 * Defines the WPF application class, which only loads its markup-defined content.
 */
using System.Windows;

public partial class TamperingApp : Application {
    public TamperingApp() {
        this.InitializeComponent();
    }
}
