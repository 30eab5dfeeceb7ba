using System;

namespace Gardalor.CameraAnalytics.Settings
{
    /// <summary>Settings of one of the camera's own (built-in) analysts; Id names the analyst.</summary>
    public class CameraBuiltInAnalystSettings
    {
        public Guid Id { get; set; }

        /// <summary>The analyst is switched on for the channel (065's ConfigurationValidator reads it).</summary>
        public bool IsAnalystEnabled { get; set; }
    }
}
