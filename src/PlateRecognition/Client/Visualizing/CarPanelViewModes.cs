using System;
using System.ComponentModel;

namespace PlateRecognition.Client.Visualizing
{
    /// <summary>
    /// Stored by value; the explicit 0 anchors the order, so new members go at the end to keep
    /// saved settings valid.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public enum CarPanelViewModes
    {
        ShowAll = 0,
        ShowOnlyIntercept,
        ShowNone,

        // The names the panel's settings give the same modes: the panel with its plates, or icons only.
        Normal = ShowAll,
        ShowSeveralPlates = ShowAll,
        IconsOnly = ShowNone
    }

    /// <summary>
    /// Description values are localisation keys; AdditionalInfo uses the CarInfo key.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public enum CarPanelAdditionalInfoTypes
    {
        [Description("AutoVPRSPlugin.PlateInfoVisualizer.OwnerInfo")]
        OwnerInfo = 0,
        [Description("AutoVPRSPlugin.PlateInfoVisualizer.TimeAndDirectionInfo")]
        TimeAndDirectionInfo,
        [Description("AutoVPRSPlugin.PlateInfoVisualizer.CarInfo")]
        AdditionalInfo,
        [Description("AutoVPRSPlugin.PlateInfoVisualizer.OnlyPlate")]
        OnlyPlate
    }
}
