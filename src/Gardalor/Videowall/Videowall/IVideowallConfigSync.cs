namespace Gardalor.Videowall.Videowall
{
	/// <summary>
	/// A client's session that keeps the video-wall layout in step with its server (VideowallConfigSync).
	/// </summary>
	public interface IVideowallConfigSync
	{
	}
}
