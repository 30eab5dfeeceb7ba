/*
 * Advertises lens-only PTZ for this camera stream: both pan/tilt direction sets are zeroed, while
 * zoom, continuous zoom, continuous focus and manual focus are switched on; the constructor
 * arguments pass to the base unchanged.
 */
using System;

using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

internal class FocusZoomPtzController : CameraStreamBase7
{
    
    
    #region constructor
    public FocusZoomPtzController(Func<System.IO.Stream> getDataStream, Func<String> getSessionId,
        ConnectionParameters conParams)
        : base(getDataStream, getSessionId, conParams)
    {
        PtzCapabilities2.SupportedContiniousMoveDirections = 0;
        PtzCapabilities2.SupportedStepMoveDirections = 0;           
        PtzCapabilities2.ZoomSupports =
            PtzCapabilities2.ContiniousZoomSupports = true;
        PtzCapabilities2.ContiniousFocusSupports =
            PtzCapabilities2.ManualFocusSupports = true;
    }
    #endregion
}
