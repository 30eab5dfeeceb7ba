/// <summary>
/// Reads and writes the common config, the video wall config and remote-control data.
/// </summary>
public interface IConfigProvider
{
	/// <summary>
	/// Сохранить конфигурацию в хранилище.
	/// </summary>
	/// <param name="config">конфигурация</param>
	void SaveConfig(Gardalor.Config.CommonConfig config);

	void SaveVideowallConfig(Gardalor.ClientServer.Videowall.VideowallConfig videowallConfig);
	/// <summary>
	/// Saves raw bytes under a file name.
	/// </summary>
	void SaveFileData(string fileName, byte[] remoteControlConfiguration);

	/// <summary>
	/// Прочитать конфигурацию из хранилища.
	/// </summary>
	/// <returns>сохранённая конфигурация</returns>
	Gardalor.Config.CommonConfig GetConfig();
	/// <summary>
	/// Builds the config for one user. It uses that user's auth and the server they are connected
	/// to.
	/// </summary>
	Gardalor.Config.CommonConfig GetSingleUserConfig(Gardalor.AuthInfo authInfo, string connectedServerUrl, System.Guid connectedServerId);
    Gardalor.ClientServer.Videowall.VideowallConfig GetVideowallConfig();
    byte[] GetClientRemoteControlConfiguration(System.Guid batchId);
}
