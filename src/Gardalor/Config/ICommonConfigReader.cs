namespace Gardalor.Config
{
	/// <summary>
	/// Gives the common configuration this server currently works with.
	/// </summary>
	public interface ICommonConfigReader
	{
		CommonConfig GetCommonConfig();
	}
}
