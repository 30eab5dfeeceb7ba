using System;

namespace Gardalor.MacroscopOrionBridge
{
    /// <summary>A camera's own settings of the bridge (Settings.GetCameraSettings), kept with the bridge's settings file.</summary>
    [Serializable]
    [GardalorSerializable]
    public class OrionCameraSettings
    {
        /// <summary>Whether the camera's motion alarms go to the alarm system (its EnableMDetector/DisableMDetector commands set it).</summary>
        public bool IsMDEnabled { get; set; } = true;
    }
}
