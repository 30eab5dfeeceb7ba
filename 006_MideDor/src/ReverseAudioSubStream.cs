/*
 * Sends sound from the host to the camera over a TCP control connection that exchanges XML
 * messages. OpenStream connects to the port reported by the protocol client, authenticates, starts
 * reverse audio and reads one reply after each request. PushSoundFrame fills soundQueue on the
 * producer side, while PlaybackLoop drains it. PlaybackLoop wraps each frame in an XML data
 * message and a binary frame header, writes it, and handles stray replies and periodic heartbeats
 * in between. ClearSources releases the socket.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using System.Net.Sockets;
using Gardalor.IpDevices.OutputSoundCodecs;
using Basic.Queues;
using Gardalor.IpDevices;
using Gardalor.Frames.Sound;
using System.Threading;
using Gardalor.Frames;
using System.Text;

class ReverseAudioSubStream : CameraStreamBase
{
	TcpClient tcpClient;

	NetworkStream stream;

	OutputSoundCodec outputCodec;

	readonly TopSeeClient topSeeClient;

	readonly byte[] responseBuffer = new byte[3072];

	/// <summary>
	/// Bounded queue of 16 frames fed by PushSoundFrame and drained by the send loop.
	/// </summary>
	readonly OutputSoundQueue soundQueue = new OutputSoundQueue(16);

	/// <summary>
	/// TickCount value of the last heartbeat. OpenStream sets it, so the first heartbeat interval
	/// is measured from when the connection opens.
	/// </summary>
	int? lastHeartbeatTick;

	const int HeartbeatIntervalMs = 10000;

	const string AuthMessageTemplate = 
		@"<?xml version=""1.0"" encoding=""GB2312"" ?><XML_TOPSEE>
<MESSAGE_HEADER
Msg_type=""USER_AUTH_MESSAGE""
Msg_code=""CMD_USER_AUTH""
Msg_flag=""0""
/><MESSAGE_BODY>
<USER_AUTH_PARAM
Username=""{0}""
Password=""{1}""/>
</MESSAGE_BODY>
</XML_TOPSEE>";

	const string HeartbeatMessage = 
		@"<?xml version=""1.0"" encoding=""GB2312"" ?><XML_TOPSEE>
<MESSAGE_HEADER
Msg_type=""AUXPTZ_HEARTBEAT_MESSAGE""
Msg_code=""CMD_HEARTBEAT""
Msg_flag=""0""
/><MESSAGE_BODY/>
</XML_TOPSEE>";

	const string StartReverseAudioMessage = 
		@"<?xml version=""1.0"" encoding=""GB2312"" ?><XML_TOPSEE>
<MESSAGE_HEADER
Msg_type=""REVERSE_AUDIO_MESSAGE""
Msg_code=""CMD_RA_START""
Msg_flag=""0""
/><MESSAGE_BODY>
<RA_START_PARAM
AudioForamt=""G711""
Channels=""1""
SampleRate=""8000""
Bitrate=""64000""
RTPSendPort=""0""
ConnectType=""1""
/>
</MESSAGE_BODY>
</XML_TOPSEE>";

	const string G711DataMessage = 
		@"<?xml version=""1.0"" encoding=""GB2312"" ?>
<XML_TOPSEE>
<MESSAGE_HEADER
Msg_type=""MEDIA_DATA_MESSAGE""
Msg_code=""3""
Msg_flag=""0""
/>
<MESSAGE_BODY>
<POS
StartPos=""0""
DataLen=""1044""
/>
</MESSAGE_BODY>
</XML_TOPSEE>";

	const string AacDataMessageTemplate = 
		@"<?xml version=""1.0"" encoding=""GB2312"" ?>
<XML_TOPSEE>
<MESSAGE_HEADER
Msg_type=""MEDIA_DATA_MESSAGE""
Msg_code=""3""
Msg_flag=""0""
/>
<MESSAGE_BODY>
<POS
StartPos=""0""
DataLen=""{0}""
/>
</MESSAGE_BODY>
</XML_TOPSEE>";

	/// <summary>
	/// Each header array is 24 bytes. It sits between the XML message text and the audio payload in
	/// every data packet.
	/// </summary>
	readonly byte[] g711FrameHeader =
	{
		/*Seq = */0x00, 0x00, 0x00, 0x00,
		/*Timestamp = */0x39, 0xf2, 0x0a, 0x09,
		/*SSRC = */0x39, 0xf2, 0x0a, 0x09,
		/*Codec = */0x00, 0x00, 0x00, 0x04,
		/*FrameParam = */0x11, 0x01, 0x01, 0x01,
		0x00, 0x00, 0x00, 0x00,
	};

	readonly byte[] aacFrameHeader =
	{
		/*Seq = */0x00, 0x00, 0x00, 0x00,
		/*Timestamp = */0xed, 0xf4, 0xf4, 0x00,
		/*SSRC = */0xed, 0xf4, 0xf4, 0x00,
		/*Codec = */0x00, 0x00, 0xcb, 0x01,
		/*FrameParam = */0x11, 0x01, 0x01, 0x01,
		0x00, 0x00, 0x00, 0x00
	};

	public ReverseAudioSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
		topSeeClient = new TopSeeClient(conParams);
	}

	protected override bool OpenStream(CancellationToken token)
	{
		lastHeartbeatTick = Environment.TickCount;

		// The server is set to port 80 before the client is asked for the port the audio
		// connection actually uses.
		base.SetServerAndPort(80);
		var ptzPort = topSeeClient.GetPtzPort();

		outputCodec = topSeeClient.CreateOutputSoundCodec();

		tcpClient = SocketFactory.CreateClient(base.IsNarrow, base.UsesIpv6);

		tcpClient.Connect(ipAddress, ptzPort);

		stream = tcpClient.GetStream();

		// Login and password are XML-escaped so that quotes or ampersands cannot break the
		// attribute values. Authentication comes before the start request, and each send is
		// followed by one read into responseBuffer.
		TopSeeClient.SendMessage(stream, string.Format(AuthMessageTemplate, System.Security.SecurityElement.Escape(conParams.Login), System.Security.SecurityElement.Escape(conParams.Password)));
		TopSeeClient.ReadMessage(stream, responseBuffer);

		TopSeeClient.SendMessage(stream, StartReverseAudioMessage);
		TopSeeClient.ReadMessage(stream, responseBuffer);

		return true;
	}

	protected override void ClearSources()
	{
		SocketCloser.ReleaseClient(tcpClient);
	}

	protected override void PlaybackLoop(CancellationToken token)
	{
		byte[] frameHeader;

		string messageTemplate;

		// The template and header are chosen once per playback run, and any codec other than G711U
		// gets the AAC pair.
		if (outputCodec is G711UOutputSoundCodec)
		{
			messageTemplate = G711DataMessage;
			frameHeader = g711FrameHeader;
		}
		else
		{
			messageTemplate = AacDataMessageTemplate;
			frameHeader = aacFrameHeader;
		}

		Throttle pacer = new Throttle(110);

		while(!token.IsCancellationRequested)
		{
			//Прочитать ответ от Y-Cam.

			if(stream.DataAvailable)
				TopSeeClient.ReadMessage(stream, responseBuffer);

			//Отправить heartbeat запрос, если прошло достаточно времени.

			if(TickTimeout.ExpireAndRestart(ref lastHeartbeatTick, HeartbeatIntervalMs, false))
				TopSeeClient.SendMessage(stream, HeartbeatMessage);

			//Обработать возможно пришедший звуковой фрейм.

			RawFrame frame;

			// The as cast turns a frame of the other codec into null, so that frame is skipped and
			// never sent.
			if(outputCodec is G711UOutputSoundCodec)
				frame = soundQueue.Dequeue(1000) as RawG711UFrame;
			else
				frame = soundQueue.Dequeue(1000) as RawAACFrame;

			if(frame != null)
			{
				var message = messageTemplate;

				// Only the AAC template has a {0} slot, so a 300-byte frame gives DataLen="300".
				// The G711 template keeps its fixed length.
				if(outputCodec is AACOutputSoundCodec)
					message = String.Format(messageTemplate, frame.UndecodedRefData.Length);

				var messageBytes  = Encoding.UTF8.GetBytes(message);

				// The packet is the XML text, then the 24-byte header, then the frame buffer, all
				// passed in one SendMessage call.
				var packet = ByteArrayJoiner.Concat2
				(
					messageBytes,
					ByteArrayJoiner.Concat2(frameHeader, frame.UndecodedRefData.Buffer)
				);

				TopSeeClient.SendMessage(stream, packet);
			}

			// Every pass ends with the Throttle pacing the loop, whether or not a frame was sent.
			pacer.WaitIfNeeded();
		}
	}

	/// <summary>
	/// Called on the producer side; the frame waits in soundQueue until PlaybackLoop dequeues it.
	/// </summary>
	protected override void PushSoundFrame(RawSoundFrame soundFrame)
	{
		soundQueue.Enqueue(soundFrame);
	}
}
