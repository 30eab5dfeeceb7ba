/*
 * Opens a camera stream. The constructor splits the configured address into host, port and path.
 * StartStream later uses the host and port to build a chunk source, and the sound setting picks
 * its stream type. The stream only starts if the base start runs and the device answers.
 */
using System;
using System.Net;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Core;

public class BelravioCamera : VideoStreamBase
{
    public BelravioCamera(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        HostAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        // Int32.Parse throws if the extracted port part is not numeric, so a malformed address
        // fails here in the constructor rather than at stream start.
        Port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        Path2 = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Path, string.Empty);
    }

    protected override bool StartStream(CancellationToken token)
    {
        base.StartStream(token);
        // When the device cannot be reached, no session is created and false is returned, so
        // Session keeps whatever value it had before.
        if (!IsDeviceAvailable())
        {
            return false;
        }

        // The two branches differ only in the stream type: audio is requested only when sound is
        // turned on.
        if (conParams.IsSoundOn)
        {
           Session = new DataChunkSource(
                Credentials2, 
                HostAddress, 
                Port, 
                conParams.Id, 
                base.GetStreamParameter(), 
                BelravioStreamType.VideoAndAudio,
                conParams.IsIpv6Enabled);
        }
        else
        {
            Session = new DataChunkSource(
                Credentials2, 
                HostAddress, 
                Port, 
                conParams.Id, 
                base.GetStreamParameter(), 
                BelravioStreamType.VideoOnly,
                conParams.IsIpv6Enabled);
        }

        // The method's result is whatever the new session's Start reports.
        return Session.Start();
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential networkCredential = new NetworkCredential(conParams.Login, conParams.Password);
        string ip = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }
}
