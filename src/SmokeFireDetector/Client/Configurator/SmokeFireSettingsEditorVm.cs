/*
 * A view model for editing smoke and fire detection settings. The constructor copies the detect
 * flags and fire logic type from the given settings, then starts a background query of the
 * server's module state. That query sets the error flags and the error message the view shows.
 * GetSettings builds the result from the edited values. All properties store and read their values
 * through BaseViewModel's NotifyPropertyGet and NotifyPropertySet.
 */
using Gardalor.Analysis;
using GUISDK.Helpers;
using Localization;
using Strings = Localization.Strings;
using SmokeFireDetectorLogic;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using static SmokeFireDetectorLogic.SmokeFireDetectorSettings;

namespace SmokeFireDetector.Client.Configurator
{
  class SmokeFireSettingsEditorVm : BaseViewModel
  {
    public bool DetectFire
    {
      get => NotifyPropertyGet(() => DetectFire);
      set => NotifyPropertySet(() => DetectFire, value);
    }

    public bool DetectSmoke
    {
      get => NotifyPropertyGet(() => DetectSmoke);
      set => NotifyPropertySet(() => DetectSmoke, value);
    }

    public FireLogicType SelectedFireLogic
    {
      get => NotifyPropertyGet(() => SelectedFireLogic);
      set
      {
        // NnFireSelected is derived from the logic type and must be updated after it.
        NotifyPropertySet(() => SelectedFireLogic, value);
        // For example, choosing FireLogicKonst sets NnFireSelected to true, and any other logic
        // type sets it to false.
        NnFireSelected = SelectedFireLogic == FireLogicType.FireLogicKonst;
      }
    }

    /// <summary>
    /// The setter is public, so the view can change this flag on its own, but the next assignment
    /// to SelectedFireLogic overwrites it.
    /// </summary>
    public bool NnFireSelected
    {
      get => NotifyPropertyGet(() => NnFireSelected);
      set => NotifyPropertySet(() => NnFireSelected, value);
    }

    public string ErrorMessageNn
    {
      get => NotifyPropertyGet(() => ErrorMessageNn);
      set => NotifyPropertySet(() => ErrorMessageNn, value);
    }

    public bool NnErrorOccurred
    {
      get => NotifyPropertyGet(() => NnErrorOccurred);
      set => NotifyPropertySet(() => NnErrorOccurred, value);
    }

    public bool MdErrorOccurred
    {
      get => NotifyPropertyGet(() => MdErrorOccurred);
      set => NotifyPropertySet(() => MdErrorOccurred, value);
    }

    public bool GpuErrorOccurred
    {
      get => NotifyPropertyGet(() => GpuErrorOccurred);
      set => NotifyPropertySet(() => GpuErrorOccurred, value);
    }

    /// <summary>
    /// The host serves the module-state query and supplies the URL shown in the connection error
    /// message.
    /// </summary>
    readonly ISettingsHost _settingsHost;

    public SmokeFireSettingsEditorVm(ISettingsHost settingsHost, SmokeFireDetectorSettings settings, bool mdEnabled)
    {
      _settingsHost = settingsHost;
      DetectFire = settings.DetectFire;
      DetectSmoke = settings.DetectSmoke;
      // Assigning through the property also sets the initial NnFireSelected value.
      SelectedFireLogic = settings.FireLogicType;
      // A disabled motion detector is shown as an error state.
      MdErrorOccurred = !mdEnabled;
#pragma warning disable 4014
      // Fire-and-forget; the error flags fill in once the server answers, so they can still be
      // unset if OK is pressed early.
      CheckModuleState();
#pragma warning restore 4014
    }

    public SmokeFireDetectorSettings GetSettings()
    {
      // Any setting not edited here keeps its value from GetDefaultSettings, not from the settings
      // passed to the constructor.
      var settings = GetDefaultSettings();
      settings.DetectFire = DetectFire;
      settings.DetectSmoke = DetectSmoke;
      settings.FireLogicType = SelectedFireLogic;

      return settings;
    }

    private async Task CheckModuleState()
    {
      try
      {
        // A null result covers two cases: a reply that is not an int, and an exception, which
        // GetInfoFromServerAsync logs and turns into null. Both show the connection error.
        var info = await GetInfoFromServerAsync();
        
        // Codes: 0 no error, 1 neural module error, 2 GPU error; other values only clear
        // NnErrorOccurred.
        if (info != null)
        {
          NnErrorOccurred = false;
          
          int nnModuleError = Convert.ToInt32(info.Value);
          if (nnModuleError == 0)
          {
            ErrorMessageNn = string.Empty;
          }
          else if (nnModuleError == 1)
          {
            ErrorMessageNn = $"{Strings.Plugins.NeuroLibFull}";
            NnErrorOccurred = true;
          }
          else if (nnModuleError == 2)
          {
            // Code 2 leaves ErrorMessageNn as it was and leaves NnErrorOccurred false.
            GpuErrorOccurred = true;
          }
        }
        else
        {
          NnErrorOccurred = true;
          ErrorMessageNn = $"{Strings.Plugins.ServerConnectionError} {_settingsHost.ServerUrl}";
        }
      }
      catch (Exception e)
      {
        // If LogManager is null, the exception is dropped without being logged.
        PluginServices.LogManager?.LogException(e, "SmokeFireDetector: failed to check module state.");
      }
    }

    private int? GetInfoFromServer()
    {
      // Any reply that is not an int becomes null.
      return _settingsHost.GetAdditionalInfoFromServer() as int?;
    }

    private async Task<int?> GetInfoFromServerAsync()
    {
      try
      {
        // LongRunning keeps the blocking server call off the UI thread and out of the thread pool.
        var processTask = new Task<int?>(GetInfoFromServer, TaskCreationOptions.LongRunning);
        processTask.Start();
        // The await resumes on the caller's captured synchronization context if there is one, so
        // the property setters in CheckModuleState run back on that context.
        var res = await processTask;
        return res;
      }
      catch (Exception e)
      {
        PluginServices.LogManager?.LogException(e, "SmokeFireDetector: failed to receive data from server.");
        return null;
      }
    }
  }
}
