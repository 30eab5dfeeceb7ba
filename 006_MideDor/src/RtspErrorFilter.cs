/*
 * Filters RTSP error codes before reporting them: 1002 is reported as code 0, every other code of
 * 1000 or above is dropped, and lower codes pass through unchanged.
 */
using Gardalor.RealTimeFrameProviding;

internal class RtspErrorFilter : ErrorReportingBase
{
    public RtspErrorFilter(ConnectionParameters conParams) : base(conParams)
    {
    }

    public override void HandleRtspError(int code, int channel)
    {
        if (code == DoorPhoneController.CodeSpecialError)
        {
            base.HandleRtspError(DoorPhoneController.CodeNone, channel);
        }

        if (code >= DoorPhoneController.CodeWarningBase)
            return;

        base.HandleRtspError(code, channel);
    }
}
