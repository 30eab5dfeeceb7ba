// The continuous action a D-Link NIPCA PTZ driver last started, so that its Stop sends the matching halt
// (DLinkPtzDevice.cs: direction=stop after a move, zoomstop after a zoom; DLinkFocusControllerBase.cs: the focus stop
// code).
namespace MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.PTZ
{
    public enum DLink_NIPCA_ContinousPtzAction
    {
        MoveContinious,
        ZoomContinious,
        FocusContinious
    }
}
