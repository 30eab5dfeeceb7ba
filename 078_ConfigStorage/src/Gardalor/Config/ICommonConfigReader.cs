namespace Gardalor.Config
{
	/// <summary>
	/// Gives the common configuration this server currently works with.
	/// </summary>
	public interface ICommonConfigReader
	{
		/// <summary>Raised when a new configuration has been taken in.</summary>
		event System.Action ConfigOnServerChanged;

		/// <summary>Raised when a new configuration has been taken in that the server must restart for.</summary>
		event System.Action ConfigOnServerChangedCritical;

		bool ConfigExists { get; }

		CommonConfig GetCommonConfig();
	}
}
