/// <summary>
/// Channel for the combined image stream that builds a PTZ controller and a digital-outputs
/// controller. Both write to the stream returned by GetDataStream, and the PTZ controller is kept
/// in the inherited ptzController field.
/// </summary>
internal class DeviceChannel : ChannelBase, IChannelControls {
    public DeviceChannel(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) {
    }
    public override Gardalor.IpDevices.PTZ.IPtzController CreatePtzController() {
        ptzController = new PtzController(GetDataStream, conParams);
        return ptzController;
    }
    public Gardalor.IpDevices.IO.IDigitalOutputsController CreateDigitalOutputsController() {
        return new DigitalOutputsController(GetDataStream, conParams);
    }
}
