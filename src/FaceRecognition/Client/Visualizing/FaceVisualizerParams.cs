/*
 * Holds one channel's face-panel display settings, serialized with the plugin's parameters. Each
 * setting's field is marked OptionalField, so serialized data without that field still loads,
 * leaving the default value. GetDefaultParams builds a fresh instance, and UpdateParams copies
 * settings into an existing instance that other holders may share.
 */
using System;
using System.Runtime.Serialization;
using FaceRecognition.Client.Common;

namespace FaceRecognition.Client.Visualizing
{
  [Serializable, GardalorSerializable]
  internal class FaceVisualizerParams
  {
    /// <summary>
    /// All settings keep their type defaults (false or the enum's zero value), except that the
    /// visitor statistics analyst shows only the face.
    /// </summary>
    public static FaceVisualizerParams GetDefaultParams(Guid analystId)
    {
      var param = new FaceVisualizerParams();
      if (analystId == ClientFaceUtils.VisitorStatisticsId)
      {
        param.FacePanelAdditionalInfoType = FacePanelAdditionalInfoTypes.OnlyFace;
      }
      return param;
    }

    [OptionalField]
    private FacePanelViewModes _viewMode;

    public FacePanelViewModes ViewMode
    {
      get { return _viewMode; }
      set { _viewMode = value; }
    }

    [OptionalField]
    private FacePanelAdditionalInfoTypes _facePanelAdditionalInfoType;

    public FacePanelAdditionalInfoTypes FacePanelAdditionalInfoType
    {
      get { return _facePanelAdditionalInfoType; }
      set { _facePanelAdditionalInfoType = value; }
    }

    [OptionalField]
    private bool _onlyIdentifiedFaces;

    public bool OnlyIdentifiedFaces
    {
      get { return _onlyIdentifiedFaces; }
      set { _onlyIdentifiedFaces = value; }
    }

    [OptionalField]
    private bool _showAge;

    public bool ShowAge
    {
      get { return _showAge; }
      set { _showAge = value; }
    }

    [OptionalField]
    private bool _showEmotion;

    public bool ShowEmotion
    {
      get { return _showEmotion; }
      set { _showEmotion = value; }
    }

    [OptionalField]
    private bool _showFaceRects;

    public bool ShowFaceRects
    {
      get { return _showFaceRects; }
      set { _showFaceRects = value; }
    }


    [Obsolete("Не используется с версии 3.1")]
    private bool _disableAutoSelectNewRecord = true;
    [Obsolete("Не используется с версии 3.1")]
    private bool _showGender;

    /// <summary>
    /// Copies the six current settings in place rather than replacing the object, so every holder
    /// of this instance sees the new values. The two obsolete fields are not copied.
    /// </summary>
    internal void UpdateParams(FaceVisualizerParams newParams)
    {
      OnlyIdentifiedFaces = newParams.OnlyIdentifiedFaces;
      ViewMode = newParams.ViewMode;
      FacePanelAdditionalInfoType = newParams.FacePanelAdditionalInfoType;
      ShowAge = newParams.ShowAge;
      ShowEmotion = newParams.ShowEmotion;
      ShowFaceRects = newParams.ShowFaceRects;
    }
  }
}
