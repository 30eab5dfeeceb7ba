using System;
using System.Net;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Network.Http;
using Gardalor;
using System.Threading;
using Basic.Data;
using Basic.Network;
using Basic.Utils.Network;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;

//---: ///  тестовая камера UIP-250HD
public class Mpeg4FrameProvider3 : MultipartAvStreamBase
{
	//--- CONSTRUCTORS

    public Mpeg4FrameProvider3(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Sets ContentBase before calling the base reset, which clears HeaderSent and then runs the
    /// base provider reset.
    /// </summary>
    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Ip, conParams.Address);
        // The port defaults to 80; a port part that is not numeric throws.
        port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

		//--- основной поток
		if (subParams.StreamType == Gardalor.StreamTypes.Default)					
		{                                                                          
		    auxiliaryText = GetStreamPathMain();
		}	
																						//--- доп поток
		else if (subParams.StreamType == Gardalor.StreamTypes.Extra)				
		{
		    auxiliaryText = GetStreamPathSub();
		}                                                                            

	    auxiliaryLabel = string.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);

		return base.OpenStream(cancellationToken);
    }

	protected virtual string GetStreamPathMain()
	{
		return "/ipcam/mpeg4.cgi?audiostream=1";
	}

	protected virtual string GetStreamPathSub()
	{
		// Unlike the main stream, the sub stream uses the separate mpeg4cif.cgi source.
		return "/ipcam/mpeg4cif.cgi?audiostream=1";
	}

	/// <summary>
	/// Only builds credentials and address parts; nothing is sent to the camera.
	/// </summary>
	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
	{
		NetworkCredential	vCredential = new NetworkCredential(conParams.Login, conParams.Password);
		string				vAddress	= NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Ip, conParams.Address);
		int					vPort       = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
	}
}
