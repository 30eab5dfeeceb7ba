/*
 * Motion detection settings: whether detection runs, its configuration mode, start and end events,
 * use of the camera's own detector, and the zones watched.
 */
using System;
using System.Collections.Generic;

namespace Gardalor.Network.WebSockets.Dto
{
    [Serializable]
    [GardalorSerializable]
    internal class MotionDetectionSettings
    {
        public bool IsEnabled { get; set; }
        public Config.MdConfigModes ConfigurationMode { get; set; }
        public bool StartEndEventEnabled { get; set; }
        public bool IsCameraMotionDetectorUsed { get; set; }
        public IEnumerable<Config.MDZoneDef> DetectingZones { get; set; }
    }
}
