/*
 * Settings window code-behind; all its content comes from InitializeComponent.
 */
using System.Windows;

internal partial class ZallerenSettingsWindow : Window {
    public ZallerenSettingsWindow() {
        InitializeComponent();
    }
}
