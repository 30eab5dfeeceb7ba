/*
 * PTZ controller that forwards stop and move-to commands to the PtzControl it was given, or to a
 * new one built from the connection parameters when none is passed.
 */
using Gardalor.RealTimeFrameProviding;
using StreamHelpers;

namespace CameraStreaming
{
    class OinOnePtzController : OutputControllerBase
    {
        readonly PtzControl ptzControl;
        public OinOnePtzController(ConnectionParameters connectionParameters, PtzControl ptzControl = null) : base(connectionParameters) => this.ptzControl = ptzControl ?? new PtzControl(connectionParameters);
        public override void StopPtzMove() => this.ptzControl.Stop();
        public override void PtzMoveTo(int pan, int tilt) => this.ptzControl.MoveTo(pan, tilt);
    }
}
