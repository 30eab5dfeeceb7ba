namespace QuabeTec.PlatformInvoke
{
	/// <summary>
	/// Frame type of an MPEG-4 frame.
	/// </summary>
	public enum Mpeg4FrameTypes
	{
		I,
		P,
		B,
		Other
	}
}
