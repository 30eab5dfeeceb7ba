using Gardalor.ClientServer;
using Gardalor.Config;

namespace Gardalor.ConfigProviding
{
	/// <summary>
	/// Reads the configuration a server gives its user (CommonConfigRequest); a server that can't give it answers
	/// with ConfigStorageException, which is thrown here again.
	/// </summary>
	public class ConfigProvider
	{
		private readonly string _serverUrl;
		private readonly AuthInfo _authInfo;
		private readonly int _timeoutMs;

		public ConfigProvider(string serverUrl, AuthInfo authInfo, int timeoutMs)
		{
			_serverUrl = serverUrl;
			_authInfo = authInfo;
			_timeoutMs = timeoutMs;
		}

		public CommonConfig GetSingleUserConfig()
		{
			var request = new CommonConfigRequest(_serverUrl, _authInfo) { TimeoutMs = _timeoutMs };
			return (CommonConfig)ServerExecutor.Execute(request);
		}
	}
}
