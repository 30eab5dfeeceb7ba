using System;
using FaceRecognition.Client.Configurator.Light;

namespace FaceRecognition.Client.Configurator.Complete
{
    /// <summary>The light dialog's rows and the complete module's two flags.</summary>
    internal sealed class CompleteSettingsWindow : LightSettingsWindow
    {
        public CompleteSettingsWindow(Guid channel) : base(channel)
        {
            AddCheckBox("RecognizeCoveredFaces");
            AddCheckBox("RecognizeRotatedFaces");
        }
    }
}
