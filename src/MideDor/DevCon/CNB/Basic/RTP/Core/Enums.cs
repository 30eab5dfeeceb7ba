namespace MideDor.DevCon.CNB.Basic.RTP.Core
{
	/// <summary>
	/// Тип авторизации, используемый в командах RTSP.
	/// </summary>
	public enum AuthenticationType
	{
		/// <summary>
		/// Нет авторизации.
		/// </summary>
		None,

		/// <summary>
		/// Basic.
		/// </summary>
		Basic,

		/// <summary>
		/// Digest с quality of protection.
		/// </summary>
		DigestWithQop,

		/// <summary>
		/// Digest без quality of protection.
		/// </summary>
		DigestWithoutQop,
	}

	/// <summary>
	/// Транспортный протокол для потока RTSP.
	/// </summary>
	public enum RTSPtransportProtocol
	{
		/// <summary>
		/// RTP over UDP Unicast (TCP only, четные порты).
		/// </summary>
		UdpUnicast,

		/// <summary>
		/// RTP over UDP Multicast (TCP only).
		/// </summary>
		UdpMulticast,

		/// <summary>
		/// RTP over TCP.
		/// </summary>
		Tcp,

		/// <summary>
		/// RTP over HTTP (TCP only).
		/// </summary>
		Http,
	}

	/// <summary>
	/// Implicit values 0 to 8, so Play is 4, the same number as Play in the Acumen RtspCommandType.
	/// Inserting a member shifts every later code.
	/// </summary>
	public enum RtspCommandType
	{
		None,
		Describe,
		SetupVideo,
		SetupAudio,
		Play,
		Teardown,
		Init1,
		Init2,
		Options
	}

	/// <summary>
	/// Implicit values 0 to 3. VideoAndAudio=3 matches the same member in the Acumen stream type.
	/// </summary>
	public enum RtspStreamType
	{
		None,
		VideoOnly,
		AudioOnly,
		VideoAndAudio
	}
}
