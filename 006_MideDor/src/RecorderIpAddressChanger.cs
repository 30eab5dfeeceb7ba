using Basic.Exceptions;
using Gardalor.IpDevices.IP;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The GarvoLix R0xLB recorders' address change (006 CameraDevicePlugin3.cs registers it; no file declares it or gives the
/// recorder's request for it): the change is refused, as AxisIpChanger refuses one the camera does not confirm.
/// </summary>
public static class RecorderIpAddressChanger
{
    public static void ChangeIpAddress(ConnectionParameters connectionParameters, IpChangeRequiredInfo ipChangeRequiredInfo)
    {
        throw new ChangeIpException("Смена IP-адреса регистратора GarvoLix не поддерживается");
    }
}
