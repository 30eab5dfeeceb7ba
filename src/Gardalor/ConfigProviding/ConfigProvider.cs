using System;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Videowall;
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

		/// <summary>
		/// The storage address the server has saved (GetStorageUrlRequest). safe: a failed request gives null (logged)
		/// instead of throwing.
		/// </summary>
		public string GetStorageUrl(bool safe)
		{
			var request = new GetStorageUrlRequest(new ServerUrls(_serverUrl), _authInfo) { TimeoutMs = _timeoutMs };
			return (string)(safe ? ServerExecutor.TryExecute(request) : ServerExecutor.Execute(request));
		}

		/// <summary>The id of the storage the server has saved (GetStorageIdRequest).</summary>
		public Guid GetStorageId()
		{
			var request = new GetStorageIdRequest(new ServerUrls(_serverUrl), _authInfo) { TimeoutMs = _timeoutMs };
			return ((Box<Guid>)ServerExecutor.Execute(request)).Value;
		}

		/// <summary>The video-wall layout kept by the configuration store (GetVideowallConfigRequest).</summary>
		public VideowallConfig GetVideowallConfig()
		{
			var request = new GetVideowallConfigRequest(new ServerUrls(_serverUrl), _authInfo) { TimeoutMs = _timeoutMs };
			try
			{
				return (VideowallConfig)ServerExecutor.Execute(request);
			}
			catch (Exception ex) when (!(ex is OutOfMemoryException))
			{
				throw new ConfigProviderException("Не удалось получить конфигурацию видеостены с " + _serverUrl, ex);
			}
		}

		/// <summary>Stores the video-wall layout in the configuration store (SaveVideowallConfigRequest).</summary>
		public void SaveVideowallConfig(VideowallConfig config)
		{
			var request = new SaveVideowallConfigRequest(new ServerUrls(_serverUrl), config, _authInfo) { TimeoutMs = _timeoutMs };
			try
			{
				CommandServerFacade.ExecuteCommand(request);
			}
			catch (Exception ex) when (!(ex is OutOfMemoryException))
			{
				throw new ConfigProviderException("Не удалось сохранить конфигурацию видеостены на " + _serverUrl, ex);
			}
		}
	}
}
