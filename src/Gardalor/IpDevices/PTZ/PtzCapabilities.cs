namespace Gardalor.IpDevices.PTZ
{
    /// <summary>
    /// What a camera's PTZ control can do; a new instance supports nothing.
    /// </summary>
    [System.Serializable]
    [GardalorSerializable]
    public class PtzCapabilities
    {
        public PanTiltDirection SupportedContiniousMoveDirections { get; set; }

        public PanTiltDirection SupportedStepMoveDirections { get; set; }

        public bool HomePositionSupports { get; set; }

        public bool MoveToSupports { get; set; }

        public bool AreaZoomSupports { get; set; }

        public bool ZoomSupports { get; set; }

        public bool ContiniousZoomSupports { get; set; }

        public bool MaxMinZoomSupports { get; set; }

        public bool AbsoluteZoomSupports { get; set; }

        public bool AutoFocusSupports { get; set; }

        public bool ManualFocusSupports { get; set; }

        public bool ContiniousFocusSupports { get; set; }

        public bool AutoIrisSupports { get; set; }

        public bool ManualIrisSupports { get; set; }

        public bool InfraredLightSupports { get; set; }

        public bool WipersControlSupports { get; set; }

        public bool WasherControlSupports { get; set; }

        public bool NightModeSupports { get; set; }

        public bool SetRelativePositionSupports { get; set; }

        public bool SetAbsolutePositionSupports { get; set; }

        public bool GetAbsolutePositionSupports { get; set; }
    }
}
