using System;

namespace Gardalor.CameraAnalytics.Settings
{
    /// <summary>Settings of one of the camera's own (built-in) analysts; Id names the analyst.</summary>
    public class CameraBuiltInAnalystSettings
    {
        public Guid Id { get; set; }
    }
}
