using System;
using System.Net;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Network.Http;
using Gardalor;
using System.Threading;
using Basic.Data;
using Basic.Network;
using Gardalor.Frames.Video;
using Basic.Utils.Network;

//---: ///  тестовая камера UIP-250HD
public class MjpegFrameProvider4 : JpegAudioStreamBase
{
	//--- CONSTRUCTORS

    public MjpegFrameProvider4(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    
    }

    /// <summary>
    /// Host and port are worked out again on each call so that address changes take effect; the URL
    /// is set before the base method runs.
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
		return "/ipcam/mjpeg.cgi?audiostream=1";
	}

	/// <summary>
	/// The sub stream uses the same URL as the main stream.
	/// </summary>
	protected virtual string GetStreamPathSub()
	{
		return "/ipcam/mjpeg.cgi?audiostream=1";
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
