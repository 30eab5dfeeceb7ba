/*
 * Modal settings dialog; clicking OK sets DialogResult to true, which closes the window and makes
 * ShowDialog return true.
 */
using System.Windows;

internal partial class BiostarSettingsWindow : Window
{
    public BiostarSettingsWindow()
    {
        InitializeComponent();
    }

    private void OnOkClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
