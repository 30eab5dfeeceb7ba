using System;
using System.Net;
using Gardalor;
using Basic.Utils.Network;
using MideDor.DevCon.Vidigi.Basic.Video;
using System.Net.NetworkInformation;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;

/// <summary>
/// A concrete video provider that derives Host and Port from the address and picks the URL path
/// from the stream type (main gives Video=0, sub gives Video=1). It returns false when no path
/// results, and otherwise composes ContentBase before handing over to the base start-up.
/// </summary>
public class CorumVideoStream : CorumStreamBase
{
    public CorumVideoStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool InitializeStreams()
    {
        Host =
            NetworkAddressHelper.GetSinglePartOrDefault(conParams.Address, AddressPart.IP, conParams.Address);
        Port =
            Int32.Parse(NetworkAddressHelper.GetSinglePartOrDefault(conParams.Address, AddressPart.Port, "80"));

        // Path is not assigned here for any other stream type, so the empty check below decides
        // whether start-up continues.
        if (subParams.StreamType == StreamTypes.MainStream)
        {
            Path = GetPrimaryStreamPath(); ;
        }
        else if (subParams.StreamType == StreamTypes.SubStream)
        {
            Path = GetSecondaryStreamPath();
        }

        if (string.IsNullOrEmpty(Path))
        {
            return false;
        }

        ContentBase = string.Format("http://{0}:{1}{2}", Host, Port, Path);

        return base.InitializeStreams();
    }

    protected override string GetPrimaryStreamPath()
    {
        return BuildStreamPath("0") ;
    }

    protected override string GetSecondaryStreamPath()
    {
        return BuildStreamPath("1");
    }

    private string BuildStreamPath(string param)
    {
        return "/GetStream.cgi?Video=" + param;
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var networkCredential = new NetworkCredential(conParams.Login, conParams.Password);
        string ipaddr = NetworkAddressHelper.GetSinglePartOrDefault(conParams.Address, AddressPart.IP, conParams.Address); 
        int port = Int32.Parse(NetworkAddressHelper.GetSinglePartOrDefault(conParams.Address, AddressPart.Port, "80")); 
    }
}
