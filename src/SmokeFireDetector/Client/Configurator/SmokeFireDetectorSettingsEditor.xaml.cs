/*
 * Settings dialog whose OK handler checks the view model's error flags before closing. When an
 * enabled detection relies on a part whose error flag is set, it shows a message and keeps the
 * dialog open; otherwise it sets DialogResult true, which SetSettings takes as acceptance.
 */
using GUISDK.Helpers;
using SmokeFireDetectorLogic;
using System.Windows;
using System.Windows.Controls;

namespace SmokeFireDetector.Client.Configurator
{
  partial class SmokeFireDetectorSettingsEditor : Window
  {
    public SmokeFireDetectorSettingsEditor()
    {
      InitializeComponent();
    }

    private void OnOkButtonClicked(object sender, RoutedEventArgs e)
    {
      if (DataContext is SmokeFireSettingsEditorVm vm)
      {
        // && binds tighter than ||: the check is ((DetectFire && !NnFireSelected) || DetectSmoke)
        // && MdErrorOccurred. Example: smoke on, fire off, MdErrorOccurred true → blocked.
        if ((vm.DetectFire && !vm.NnFireSelected || vm.DetectSmoke) && vm.MdErrorOccurred)
        {
          GUISDK.Controls.McMessageBox.ShowInfo(this, Localization.Strings.Plugins.SmokeFireDetector.MotionDetectorWarningFull);
          return;
        }

        if (vm.NnFireSelected && vm.NnErrorOccurred)
        {
          GUISDK.Controls.McMessageBox.ShowInfo(this, Localization.Strings.Plugins.NeuroLibFull);
          return;
        }
      }

      // Reached also when DataContext is not the view model, in which case no checks run.
      DialogResult = true;
      Close();
    }
  }
}
