/*
 * Enumerations for ONVIF stream delivery types and video encodings.
 */
using MideDor.ProcomCore;

namespace MideDor.OnvifMedia
{
	public enum StreamType
	{
		RTPMulticast,
		RTPUnicast,
		Multicasting,
		MPEG4Unicast
	}

	public enum VideoEncoding
	{
		JPEG,
		MPEG4,
		H264
	}
}
