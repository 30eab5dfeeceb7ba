/*
 * Points an MJPEG stream source at the camera's /mjpeg.cgi path, with the host and port taken from
 * the connection address and port 80 as the default. SetCameraSettings only builds credentials and
 * parses the address, and it sends nothing to the camera.
 */
using System.Net; 
using Gardalor.Frames; 
using Gardalor.Frames.Video; 
using Gardalor; 
using Gardalor.RealTimeFrameProviding; 
using Basic.Device.CameraService; 
using Basic.Utils.Network; 
using System.Web; 

public class MjpegCameraSource2: MjpegStreamBase4 
{ 
	public MjpegCameraSource2(ConnectionParameters conParams, SubStreamParameters subParams) 
		: base(conParams, subParams) 
	{ 
		host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address); 
		port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80")); 
		Path2 = "/mjpeg.cgi"; 
		ContentBase = "http://" + host + ":" + port + Path2; 
	} 


	protected string GetExtraQueryString() 
	{ 
		return null; 
	} 

	protected string GetExtraHeaders() 
	{ 
		return null; 
	} 


	public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams) 
	{ 
		NetworkCredential cred = new NetworkCredential(conParams.Login, conParams.Password); 

		string ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address); 
		// int.Parse throws FormatException when the port part of the address is not numeric.
		int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80")); 
	} 



} 
