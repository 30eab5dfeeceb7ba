/*
 * Transport protocols a media stream request can name.
 */
namespace MideDor.OnvifMedia
{
	#region MediaService
	public enum TransportProtocol
	{
		UDP,
		TCP,
		RTSP,
		HTTP
	}

	#endregion
}
