using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The PTZ controller of the Panasonic iPro/WJ/WV-SxxxxL types: the vendor's camera-control CGI (Set?Func=Pan/Tilt/
/// Zoom, nphControlCamera) of its sister MideDor.PanasonicPtzController, on the channel's address and account.
/// </summary>
internal class EventChannel : MideDor.PanasonicPtzController
{
    public EventChannel(ConnectionParameters conParams)
        : base(conParams.Address, conParams.Login, conParams.Password)
    {
    }
}
