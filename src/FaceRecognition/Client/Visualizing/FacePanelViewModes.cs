/*
 * Serializable choices of which faces the panel shows, from all to none.
 */
using System;

namespace FaceRecognition.Client.Visualizing
{
    [Serializable]
    [GardalorSerializable]
    public enum FacePanelViewModes
    {
        ShowAll,
        ShowOnlyIntercept,
        ShowOnlyRecognized,
        ShowNone
    }
}
