/*
 * Opens MPEG-4 video with the same steps as the MJPEG provider, but without querying the camera.
 * Primary maps to "/GetStream.cgi?Video=0" and Secondary to "/GetStream.cgi?Video=1". OpenStream
 * builds ContentBase from the parsed host and port plus this path, and then hands off to the base
 * class.
 */
using System.Net;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Vidigi.Basic.Video;

using Basic.Utils.Network;

public class Mpeg4StreamProvider : Mpeg4StreamProviderBase
{
    #region Methods

    public Mpeg4StreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }
	                
    protected override bool OpenStream()
    {
        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        // int.Parse throws if the port part is not numeric; "80" is used when the address has no
        // port.
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        if (subParams.StreamType == StreamTypes.Primary)
            Path = GetPrimaryStreamPath();
        else if (subParams.StreamType == StreamTypes.Secondary)
            Path = GetSecondaryStreamPath();

        // GetStreamPath never returns an empty path, so this returns false only when the stream
        // type is neither Primary nor Secondary and Path was empty.
        if (string.IsNullOrEmpty(Path))
            return false;

        ContentBase = string.Format("http://{0}:{1}{2}", Host, Port, Path);

        return base.OpenStream();
    }

    protected override string GetPrimaryStreamPath()
    {
        return GetStreamPath("0");
    }

    protected override string GetSecondaryStreamPath()
    {
        return GetStreamPath("1");
    }

    private string GetStreamPath(string channel)
    {
        // No capability check is made here; the path is built from the channel number alone.
        return "/GetStream.cgi?Video=" + channel;
    }
    #endregion

    #region Camera settings

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var cr = new NetworkCredential(conParams.Login, conParams.Password);

        string ip = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }
    #endregion
}
