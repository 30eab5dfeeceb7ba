/*
 * Gives a sub-stream a NetworkDevice, registers CryptoSettings with the frame parser, and builds
 * PTZ controllers that send over that device's network stream.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;
using MideDor.DevCon.Aebell.Models.BL_E800PCB_HC20_20.Ptz;

internal class AebellSubStream : SubStreamProviderBase, IPtzControllerFactory
{
    public AebellSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {  }

    protected override CameraDeviceBase CreateDevice(ConnectionContext2 aggregat)
    {
        // Each call returns a new NetworkDevice, and the connection context is not used.
        return new NetworkDevice();
    }

    protected override void RegisterServices(FrameParser filter)
    {
       filter.Interlacer<CryptoSettings>();
    }

    public Gardalor.IpDevices.PTZ.IPtzController CreatePtzController()
    {
        var dvcPrm = this.OnwerDevice as NetworkDevice;

        // PTZ needs the owner device to be a NetworkDevice, so any other type, or none, throws
        // SubStreamException.
        if (dvcPrm == null) throw new SubStreamException("Ошибка при преобразованиии Aebell_DVR_Device в Aebell_BL_E800PCB_HC20_20_Device");

        // The lambda reads DataStream each time the controller calls it, not once at creation.
        var ptzCall = new Aebell_BL_E800PCB_HC20_20_PtzController(() => dvcPrm.DataStream);
        return ptzCall;
    }
}
