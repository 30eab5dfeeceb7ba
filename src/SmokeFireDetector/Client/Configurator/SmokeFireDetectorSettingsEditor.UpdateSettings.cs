using System;
using Gardalor.Analysis;
using SmokeFireDetectorLogic;

namespace SmokeFireDetector.Client.Configurator
{
  partial class SmokeFireDetectorSettingsEditor
  {
    /// <summary>
    /// Shows the editor over a copy of the channel's settings (the analyst client's SetSettings); on OK the copy takes
    /// the edited values and true is returned, on cancel the copy stays as it was.
    /// </summary>
    public static bool UpdateSettings(Guid channel, ISettingsHost settingsHost, ref SmokeFireDetectorSettings settings)
    {
      // The channel's motion detector state is not in the settings host this client gets: taken as enabled.
      var vm = new SmokeFireSettingsEditorVm(settingsHost, settings, true);
      var editor = new SmokeFireDetectorSettingsEditor { DataContext = vm };
      editor.FireLogicBox.ItemsSource = Enum.GetValues(typeof(FireLogicType));
      var result = editor.ShowDialog();
      if (result != true)
        return false;
      settings = vm.GetSettings();
      return true;
    }
  }
}
