namespace Gardalor.ClientServer
{
	/// <summary>
	/// The ports a server answers on: HTTP and HTTPS.
	/// </summary>
	[System.Serializable]
	[GardalorSerializable]
	public class PortSettings
	{
		private readonly int _httpPort;
		private readonly int _httpsPort;

		public PortSettings(int httpPort, int httpsPort)
		{
			_httpPort = httpPort;
			_httpsPort = httpsPort;
		}

		public int GetHttpPort()
		{
			return _httpPort;
		}

		public int GetHttpsPort()
		{
			return _httpsPort;
		}
	}
}
