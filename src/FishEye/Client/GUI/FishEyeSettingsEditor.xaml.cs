/*
 * Dialog window that plays the given stream in its Viewer while the settings are edited.
 * Confirming sets DialogResult, and Dispose releases the Viewer.
 */
using GUISDK;
using System;
using System.Windows;
using System.Windows.Controls;

namespace FishEye.Client.GUI
{
    /// <summary>
    /// Interaction logic for FishEyeSettingsEditor.xaml
    /// </summary>
    internal partial class FishEyeSettingsEditor : Window, IDisposable
    {
        public FishEyeSettingsEditor(Guid streamId)
        {
            // InitializeComponent creates Viewer from the XAML, so it has to run before Play.
            this.InitializeComponent();
            this.Viewer.Play(streamId);
        }

        private void OnConfirmButtonClicked(object sender, RoutedEventArgs e)
        {
            // In WPF, setting DialogResult on a window shown with ShowDialog closes it and returns
            // true to the caller.
            this.DialogResult = true;
        }

        public void Dispose()
        {
            // The Viewer still plays the stream after the window closes, until Dispose is called.
            this.Viewer.Dispose();
        }
    }
}
