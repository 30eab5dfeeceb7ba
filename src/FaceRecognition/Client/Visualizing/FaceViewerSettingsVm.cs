/*
 * Holds the state of the face panel settings editor. The constructor copies a FaceVisualizerParams
 * into change-notifying properties that the view binds to. Each edit changes only these
 * properties. The save command builds a new params object from their current values and raises
 * SettingsSaved with it. The exit command raises SettingsCanceled and changes nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Gardalor.GUI;
using GUISDK.Helpers;
using RelayCommand = GUISDK.Controls.RelayCommand;

namespace FaceRecognition.Client.Visualizing
{
  /// <summary>
  /// Edits a copy of the display settings, and returns a new params object on save.
  /// </summary>
  internal class FaceViewerSettingsVm : BaseViewModel
  {
    /// <summary>
    /// Subscribers receive a fresh object, and the params passed to the constructor are left as
    /// they were.
    /// </summary>
    public event Action<FaceVisualizerParams> SettingsSaved;
    public event Action SettingsCanceled;

    public FaceViewerSettingsVm(FaceVisualizerParams faceVisualizerParams)
    {
      OnlyIdentifiedFaces = faceVisualizerParams.OnlyIdentifiedFaces;
      // Any mode other than ShowNone counts as showing main info.
      ShowMainInfo = faceVisualizerParams.ViewMode != FacePanelViewModes.ShowNone;
      // This is set before the two show flags, so stored ShowAge and ShowEmotion values win, even
      // for a TimeInfo or OnlyFace layout whose setter clears them.
      SelectedItemTypes = faceVisualizerParams.FacePanelAdditionalInfoType;
      // The one age-and-gender switch is loaded from ShowAge alone, and on save it is written back
      // only to ShowAge.
      ShowAgeAndGender = faceVisualizerParams.ShowAge;
      ShowEmotion = faceVisualizerParams.ShowEmotion;
      // Both commands ignore their command parameter.
      SaveCommand = new RelayCommand(Save);
      ExitCommand = new RelayCommand(Exit);
      // The layouts offered in the list, in display order.
      Types = new ObservableCollection<FacePanelAdditionalInfoTypes>
              {
                FacePanelAdditionalInfoTypes.AllInfo,
                FacePanelAdditionalInfoTypes.OwnerInfo,
                FacePanelAdditionalInfoTypes.TimeInfo,
                FacePanelAdditionalInfoTypes.OnlyFace,
              };
    }

    public bool OnlyIdentifiedFaces
    {
      get { return NotifyPropertyGet(() => OnlyIdentifiedFaces); }
      set { NotifyPropertySet(() => OnlyIdentifiedFaces, value); }
    }

    public bool ShowMainInfo
    {
      get { return NotifyPropertyGet(() => ShowMainInfo); }
      set { NotifyPropertySet(() => ShowMainInfo, value); }
    }

    public ICommand ExitCommand
    {
      get { return NotifyPropertyGet(() => ExitCommand); }
      set { NotifyPropertySet(() => ExitCommand, value); }
    }

    public ICommand SaveCommand
    {
      get { return NotifyPropertyGet(() => SaveCommand); }
      set { NotifyPropertySet(() => SaveCommand, value); }
    }

    public ObservableCollection<FacePanelAdditionalInfoTypes> Types
    {
      get { return NotifyPropertyGet(() => Types); }
      set { NotifyPropertySet(() => Types, value); }
    }

    public FacePanelAdditionalInfoTypes SelectedItemTypes
    {
      get { return NotifyPropertyGet(() => SelectedItemTypes); }
      set {
        // The time-only and face-only layouts turn off age, gender and emotion. Selecting another
        // layout does not turn them back on.
        if (value == FacePanelAdditionalInfoTypes.TimeInfo || value == FacePanelAdditionalInfoTypes.OnlyFace)
        {
          ShowAgeAndGender = false;
          ShowEmotion = false;
        }
        // The age and emotion flags change, and raise their notifications, before the new layout
        // is stored.
        NotifyPropertySet(() => SelectedItemTypes, value); 
      }
    }

    public bool ShowAgeAndGender
    {
      get { return NotifyPropertyGet(() => ShowAgeAndGender); }
      set { NotifyPropertySet(() => ShowAgeAndGender, value); }
    }

    public bool ShowEmotion
    {
      get { return NotifyPropertyGet(() => ShowEmotion); }
      set { NotifyPropertySet(() => ShowEmotion, value); }
    }

    public bool IsGenderAvailable
    {
      get { return NotifyPropertyGet(() => IsGenderAvailable); }
      set { NotifyPropertySet(() => IsGenderAvailable, value); }
    }

    public bool IsAgeAvailable
    {
      get { return NotifyPropertyGet(() => IsAgeAvailable); }
      set { NotifyPropertySet(() => IsAgeAvailable, value); }
    }

    public bool IsEmotionAvailable
    {
      get { return NotifyPropertyGet(() => IsEmotionAvailable); }
      set { NotifyPropertySet(() => IsEmotionAvailable, value); }
    }

    /// <summary>
    /// Raises the cancel event only when a handler is attached. No settings change.
    /// </summary>
    private void Exit(object o)
    {
      var handler = SettingsCanceled;
      if (handler != null)
        handler();
    }

    private void Save(object o)
    {
      // ViewMode comes back as only ShowAll or ShowNone. For example, a loaded mode other than
      // ShowNone sets ShowMainInfo to true, which saves as ShowAll.
      var visualizerParams = new FaceVisualizerParams
                             {
                               OnlyIdentifiedFaces = OnlyIdentifiedFaces,
                               FacePanelAdditionalInfoType = SelectedItemTypes,
                               ShowAge = ShowAgeAndGender,
                               ShowEmotion = ShowEmotion,
                               ViewMode = ShowMainInfo ? FacePanelViewModes.ShowAll : FacePanelViewModes.ShowNone
                             };
      // Copying the handler first means a handler removed at this moment cannot leave a null
      // delegate to call.
      var handler = SettingsSaved;
      if (handler != null)
        handler(visualizerParams);
    }

  }
}
