using System;

namespace Gardalor.MacroscopOrionBridge
{
    /// <summary>A camera's own settings of the bridge (Settings.GetCameraSettings), kept with the bridge's settings file.</summary>
    [Serializable]
    public class OrionCameraSettings
    {
    }
}
