namespace Gardalor.Config
{
	/// <summary>How a channel's motion detection is set: one simple zone over the picture, or zones of its own (MD).</summary>
	public enum MdConfigModes
	{
		MDCM_SIMPLE,
		MDCM_MD
	}
}
