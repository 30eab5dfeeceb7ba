/*
 * Immutable description of one camera, identified by server address, port and camera index, which
 * is passed to the window service when a window is requested.
 */
using System;

namespace Gate.Common
{
	[Serializable]
	[GardalorSerializable]
	public class CameraInfo
	{
		private readonly string _serverAddress;
		private readonly int _serverPort;
		private readonly int _cameraIndex;

		/// <summary>
		/// Values are stored exactly as given, with no checks on them.
		/// </summary>
		public CameraInfo (string serverAddress, int serverPort, int cameraIndex)
		{
			_serverAddress = serverAddress;
			_serverPort = serverPort;
			_cameraIndex = cameraIndex;
		}

		public string ServerAddress {
			get {
				return _serverAddress;
			}
		}

		public int ServerPort {
			get {
				return _serverPort;
			}
		}

		public int CameraIndex {
			get {
				return _cameraIndex;
			}
		}
	}
}
