/*
 * Colour formats; NONE is -1, so YV12 is 0 and LVA_SURFACE is 23.
 */
namespace QuabeTec.PlatformInvoke
{
	public enum IppColorFormat
	{
		NONE = -1,
		YV12,
		NV12,
		YUY2,
		UYVY,
		YUV411,
		YUV420,
		YUV422,
		YUV444,
		YUV_VC1,
		Y411,
		Y41P,
		RGB32,
		RGB24,
		RGB565,
		RGB555,
		RGB444,
		GRAY,
		YUV420A,
		YUV422A,
		YUV444A,
		YVU9,
		GRAYA,
		D3D_SURFACE,
		LVA_SURFACE
	}
}
