/*
 * Choices of extra information shown with a face in the panel, from everything down to the face
 * alone. Each is marked for both .NET and Gardalor serialization, and each Description holds a
 * dotted key string.
 */
using System;
using System.ComponentModel;

namespace FaceRecognition.Client.Visualizing
{
    [Serializable]
    [GardalorSerializable]
    public enum FacePanelAdditionalInfoTypes
    {

        [Description("FaceRecognitionPlugin.FaceInfoVisualizer.AllInfo")]
        AllInfo,

        [Description("FaceRecognitionPlugin.FaceInfoVisualizer.OwnerInfo")]
        OwnerInfo,

        [Description("FaceRecognitionPlugin.FaceInfoVisualizer.TimeInfo")]
        TimeInfo,

        [Description("FaceRecognitionPlugin.FaceInfoVisualizer.OnlyFace")]
        OnlyFace
    }
}
