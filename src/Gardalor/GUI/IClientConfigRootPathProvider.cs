namespace Gardalor.GUI
{
	/// <summary>
	/// Gives a client program the folder its local settings files are kept in (the bridge's settings load from
	/// <c>ConfigPaths</c>\GateVideoBridge.settings).
	/// </summary>
	public interface IClientConfigRootPathProvider
	{
		string ConfigPaths { get; }
	}
}
