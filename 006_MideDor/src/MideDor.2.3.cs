/*
 * Drives a camera's pan, tilt, zoom and focus over HTTP, splits a buffered response stream into
 * length-prefixed chunks, and turns a motion-monitor stream into motion started and stopped
 * events. MotorizedPtzDriver probes the device once in OnStart and, by the answer, either posts
 * XML lens commands to stw.cgi or sends GET commands to ptz.cgi. Its currentAction field records
 * the last started action, so Stop can choose the matching stop command. MotionDetectionStream
 * reads chunks from its response stream and keeps a flag so each run of motion ends in one stopped
 * event. Two small classes parse a fixed packet header and pair a handler with a message type
 * byte.
 */
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Ptz.Enums;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Utils.Network;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;

public class MotorizedPtzDriver : PtzControllerBase

{
	/// <summary>
	/// The placeholder takes a signed step from GetLensStep: a positive value zooms one way and a
	/// negative value the other.
	/// </summary>
	private const string ZoomLensCommandFormat = "<StartMotorizedLensSetup><Mode>0</Mode><PTZ><ZoomReal>{0}</ZoomReal></PTZ><AF>0</AF></StartMotorizedLensSetup>";

	private const string FocusLensCommandFormat = "<StartMotorizedLensSetup><Mode>1</Mode><PTZ><FocusReal>{0}</FocusReal></PTZ><AF>0</AF></StartMotorizedLensSetup>";

	private bool _motorizedZoom;

	/// <summary>
	/// Set by every start and step method and read by Stop; only StopFocus resets it to None.
	/// </summary>
	protected PtzAction currentAction;

	private readonly HttpCommandClient _httpClient;

	private bool _motorizedFocus;

	protected string cgiPrefix = "cgi-bin/";

	public MotorizedPtzDriver(ConnectionParameters conParams) : base(conParams)
	{
		_httpClient = new HttpCommandClient(conParams);
		SetStepDurationMilliseconds(20);
	}

	private string StwCgiPath => $"/{cgiPrefix}stw.cgi";

	private string PtzCgiPath => $"/{cgiPrefix}ptz.cgi";

	public override void OnStart()
	{
		// A null response takes the else branch, so the device is treated as full PTZ.
		string resp = _httpClient.SendGetRequestSafety("/stw-cgi/ptzcontrol.cgi");
		if (resp != null && resp.Contains("Not Implemented"))
		{
			// Motorized-lens devices get zoom and manual focus only: both move-direction sets are
			// None, and zoom and focus later go through XML posts.
			PtzCapabilities.MaxMinZoomSupports = PtzCapabilities.ZoomSupports = true;
			_motorizedZoom = true;
			PtzCapabilities.SupportedStepMoveDirections = PanTiltDirection.None;
			PtzCapabilities.SupportedContiniousMoveDirections = PanTiltDirection.None;
			PtzCapabilities.ManualFocusSupports = true;
			_motorizedFocus = true;
		}
		else
		{
			PtzCapabilities.MaxMinZoomSupports = PtzCapabilities.ZoomSupports = PtzCapabilities.HomePositionSupports = true;
			PtzCapabilities.ContiniousZoomSupports = true;
			PtzCapabilities.ManualFocusSupports = true;
			PtzCapabilities.ContiniousFocusSupports = true;
			PtzCapabilities.SupportedStepMoveDirections = PanTiltDirection.All;
			_motorizedFocus = false;
		}
		PtzCapabilities.AutoFocusSupports = true;
	}

	public override string[] GetPresetsNames()
	{
		return PresetsNames;
	}

	public override void SetPresetPosition(int presetIndex)
	{
		string request = string.Format("{0}?movepresetno={1}", PtzCgiPath, PresetsNames[presetIndex]);
		_httpClient.SendGetRequestSafety(request);
	}

	public override void Stop()
	{
		switch (currentAction)
		{
		case PtzAction.ContiniousMove:
			StopMove();
			break;
		case PtzAction.ZoomIn:
		case PtzAction.ZoomOut:
			StopZoom();
			break;
		case PtzAction.FocusFar:
		case PtzAction.FocusNear:
			StopFocus();
			break;
		}
	}

	private void StopMove()
	{
		string request = string.Format("{0}?mode=ptz&move=stop", PtzCgiPath);
		_httpClient.SendGetRequestSafety(request);
	}

	private void StopZoom()
	{
		string request = string.Format("{0}?zoom=stop", PtzCgiPath);
		_httpClient.SendGetRequestSafety(request);
	}

	public override void StepMove(int panSpeed, int tiltSpeed)
	{
		currentAction = PtzAction.ContiniousMove;
		string request = BuildMoveRequest(panSpeed, tiltSpeed);
		_httpClient.SendGetRequestSafety(request);
		// Moves for a fixed second and then stops; the calling thread blocks for that time.
		Thread.Sleep(1000);
		Stop();
	}

	protected override void StepMoveWithoutStop(int panSpeed, int tiltSpeed)
	{
		currentAction = PtzAction.ContiniousMove;
		string request = BuildMoveRequest(panSpeed, tiltSpeed);
		_httpClient.SendGetRequestSafety(request);
	}

	public override void StepZoomIn(int speed)
	{
		currentAction = PtzAction.ZoomIn;
		if (_motorizedZoom)
		{
			int dist = GetLensStep(speed);
			string request = string.Format(ZoomLensCommandFormat, dist);
			_httpClient.PostDataSafety(StwCgiPath, request);
		}
		else
		{
			string request2 = BuildZoomRequest(speed, ZoomAction.ZoomIn);
			_httpClient.SendGetRequestSafety(request2);
			Thread.Sleep(1000);
			Stop();
		}
	}

	/// <summary>
	/// Maps a speed to a lens distance: 71 and above gives 100, 31 to 70 gives 10, anything else,
	/// including zero and negatives, gives 1.
	/// </summary>
	private static int GetLensStep(int speed)
	{
		if (speed > 70)
		{
			return 100;
		}
		if (speed > 30)
		{
			return 10;
		}
		return 1;
	}

	public override void StepZoomOut(int speed)
	{
		currentAction = PtzAction.ZoomOut;
		if (_motorizedZoom)
		{
			// Zooming out posts the negated step, so a speed of 50 sends -10.
			int dist = -GetLensStep(speed);
			string request = string.Format(ZoomLensCommandFormat, dist);
			_httpClient.PostDataSafety(StwCgiPath, request);
			return;
		}
		string request2 = BuildZoomRequest(speed, ZoomAction.ZoomOut);
		_httpClient.SendGetRequestSafety(request2);
		Thread.Sleep(1000);
		Stop();
	}

	/// <summary>
	/// The steps value is bucketed like a speed, so steps of 5 sends 1, not 5.
	/// </summary>
	public override void FocusFar(int steps)
	{
		string request = string.Format(FocusLensCommandFormat, GetLensStep(steps));
		_httpClient.PostDataSafety(StwCgiPath, request);
	}

	public override void FocusNear(int steps)
	{
		string request = string.Format(FocusLensCommandFormat, -GetLensStep(steps));
		_httpClient.PostDataSafety(StwCgiPath, request);
	}

	protected override void FocusFarStart(int speed)
	{
		// Repeated calls send only one command; because StopFocus resets currentAction, a new far
		// command goes out after a stop.
		if (currentAction != PtzAction.FocusFar)
		{
			currentAction = PtzAction.FocusFar;
			SendFocusCommand("far");
		}
	}

	protected override void FocusNearStart(int speed)
	{
		if (currentAction != PtzAction.FocusNear)
		{
			currentAction = PtzAction.FocusNear;
			SendFocusCommand("near");
		}
	}

	protected override void ZoomTeleStart(int zoomSpeed)
	{
		currentAction = PtzAction.ZoomIn;
		string request = BuildZoomRequest(zoomSpeed, ZoomAction.ZoomIn);
		_httpClient.SendGetRequestSafety(request);
	}

	protected override void ZoomWideStart(int zoomSpeed)
	{
		currentAction = PtzAction.ZoomOut;
		string request = BuildZoomRequest(zoomSpeed, ZoomAction.ZoomOut);
		_httpClient.SendGetRequestSafety(request);
	}

	public override void ZoomTele()
	{
		string request = string.Format("{0}?zoom=in", PtzCgiPath);
		_httpClient.SendGetRequestSafety(request);
	}

	public override void ZoomWide()
	{
		string request = string.Format("{0}?zoom=out", PtzCgiPath);
		_httpClient.SendGetRequestSafety(request);
	}

	public override void MoveToHome()
	{
		string request = string.Format("/{0}ptzhome.cgi?action=start", cgiPrefix);
		_httpClient.SendGetRequestSafety(request);
	}

	public override void SetAutoFocus()
	{
		if (_motorizedFocus)
		{
			_httpClient.PostDataSafety(StwCgiPath, "<StartMotorizedLensSetup><Mode>2</Mode><AF>1</AF><FocusArea><Enable>0</Enable></FocusArea></StartMotorizedLensSetup>");
		}
		else
		{
			_httpClient.SendGetRequestSafety($"{cgiPrefix}control.cgi?msubmenu=autofocus&action=on");
		}
	}

	private string BuildMoveRequest(int panSpeed, int tiltSpeed)
	{
		// A direction outside the eight MoveCommands keys makes the dictionary indexer throw
		// KeyNotFoundException.
		PtzAction ptzAction = MoveDirectionResolver.GetDirection(panSpeed, tiltSpeed);
		CalculatePanTiltSpeeds(panSpeed, tiltSpeed, out var panSp, out var tiltSp);
		// The query takes one speed, so the faster axis wins: pan 100 and tilt 10 give 6 and 2,
		// and 6 is sent.
		int num = Math.Max(panSp, tiltSp);
		string text = MoveCommands[ptzAction];
		return $"{cgiPrefix}ptz.cgi?mode=ptz&move={text}&speed={num}";
	}

	/// <summary>
	/// Scales nonzero speeds with integer division into 2 to 6: 1 gives 198/99 = 2, 50 gives 394/99
	/// = 3, and 100 gives 594/99 = 6. Zero stays 0 so the idle axis adds nothing. The sign is
	/// dropped because direction comes from the resolver.
	/// </summary>
	protected virtual void CalculatePanTiltSpeeds(int panSpeed, int tiltSpeed, out int panSp, out int tiltSp)
	{
		panSp = 0;
		tiltSp = 0;
		if (panSpeed != 0)
		{
			panSp = (194 + 4 * Math.Abs(panSpeed)) / 99;
		}
		if (tiltSpeed != 0)
		{
			tiltSp = (194 + 4 * Math.Abs(tiltSpeed)) / 99;
		}
	}

	private string BuildZoomRequest(int speed, ZoomAction zoomAction)
	{
		// Integer scaling into 0 to 6: 0 gives 94/99 = 0, 1 gives 99/99 = 1, 50 gives 344/99 = 3,
		// and 100 gives 594/99 = 6.
		int num = (94 + 5 * Math.Abs(speed)) / 99;
		string text = ((zoomAction == ZoomAction.ZoomIn) ? "in" : "out");
		return $"{cgiPrefix}ptz.cgi?zoom={text}&speed={num}";
	}

	private void StopFocus()
	{
		SendFocusCommand("stop");
		currentAction = PtzAction.None;
	}

	private void SendFocusCommand(string nearOrFar)
	{
		string request = $"{PtzCgiPath}?focus={nearOrFar}";
		_httpClient.SendGetRequestSafety(request);
	}

	private static readonly Dictionary<PtzAction, string> MoveCommands = new Dictionary<PtzAction, string>
	{
		{
			PtzAction.Left,
			"left"
		},
		{
			PtzAction.Right,
			"right"
		},
		{
			PtzAction.Up,
			"up"
		},
		{
			PtzAction.Down,
			"down"
		},
		{
			PtzAction.LeftUp,
			"leftup"
		},
		{
			PtzAction.LeftDown,
			"leftdown"
		},
		{
			PtzAction.RightUp,
			"rightup"
		},
		{
			PtzAction.RightDown,
			"rightdown"
		}
	};
}
public class ChunkStreamReader : MediaChunkReader
{
	public ChunkStreamReader(Stream answerStream)
		: base(answerStream)
	{
	}

	public ByteDataChunk ReadChunk()
	{
		// Resets ContentLength for this call, so a new header must be parsed before a chunk can be
		// returned.
		ContentLength = -1;
		ContentType = string.Empty;
		while (true)
		{
			if (BytesAvailable >= ContentLength && HeaderParsed)
			{
				// The first 8 bytes of each ContentLength-sized record are skipped. A record of
				// 100 bytes at ReadOffset 0 yields data from offset 8 with length 92, and the read
				// offset moves on to 100.
				Chunk.BeginOffset = ReadOffset + 8;
				Chunk.Length = ContentLength - 8;
				ReadOffset += ContentLength;
				BytesAvailable = WriteOffset - ReadOffset;
				// Cleared so the next call parses the following header. Any bytes past this record
				// stay buffered for that call.
				HeaderParsed = false;
				return Chunk;
			}
			if (BytesAvailable > MinHeaderLength && !HeaderParsed)
			{
				HeaderParsed = TryParseHeader();
			}
			// Enough data is now buffered, so the loop goes round again and returns the chunk at
			// the top without reading more.
			if (HeaderParsed && BytesAvailable >= ContentLength)
			{
				continue;
			}
			// When less than 100 KB of free space is left after WriteOffset, unread bytes are
			// moved to the buffer start. This keeps the next 100 KB read inside the buffer.
			if (BufferCapacity - WriteOffset < 102400)
			{
				// Nothing to move when the buffer is empty or already starts at zero; the offsets
				// are reset anyway.
				if (BytesAvailable != 0 && ReadOffset != 0)
				{
					if (BytesAvailable + ReadOffset <= DataBuffer.Length)
					{
						Buffer.BlockCopy(DataBuffer, ReadOffset, DataBuffer, 0, BytesAvailable);
					}
					else
					{
						throw new Exception("Ошибка: " + BytesAvailable + " + " + ReadOffset + " > " + DataBuffer.Length);
					}
				}
				ReadOffset = 0;
				WriteOffset = BytesAvailable;
			}
			base.ReadFromStream(102400);
		}
	}
}
public class MotionDetectionStream : BaseFrameProvider
{
	private bool _motionActive;

	/// <summary>
	/// A single normalized rectangle from (0,0) to (1,1), so every motion event covers the full
	/// frame.
	/// </summary>
	private Rect[] _fullFrameArea = new Rect[1]
	{
		new Rect(0.0, 0.0, 1.0, 1.0)
	};

	public MotionDetectionStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	/// <summary>
	/// Clears the motion flag on each new connection, so the first idle chunk of a fresh stream
	/// raises no stopped event.
	/// </summary>
	protected override bool PrepareConnection()
	{
		Host = NetworkAddressHelper.GetPartOfAddress(conParams.Address, AddressPart.Ip, conParams.Address);
		// int.Parse throws if the port part it returns is not numeric.
		Port = int.Parse(NetworkAddressHelper.GetPartOfAddress(conParams.Address, AddressPart.Port, "80"));
		Path = "/cgi-bin/control.cgi?msubmenu=motion&action=monitor";
		ContentBase = $"http://{Host}:{Port}{Path}";
		_motionActive = false;
		return base.PrepareConnection();
	}

	protected override void ReadFrames()
	{
		IChunkSource chunkReader = ServiceLocator.CreateBorderReader<IChunkSource>(ResponseStream);
		// Loops without end; reading ends only when ReadChunk or a handler throws.
		while (true)
		{
			ByteDataChunk frame = chunkReader.ReadChunk();
			HandleChunk(frame);
		}
	}

	protected override ChunkParser CreatePattern()
	{
		byte[] headerBytes = new byte[7] { 109, 111, 116, 105, 111, 110, 58 };
		byte[] footerBytes = new byte[2] { 13, 10 };
		return new BorderPatternMatcher(ReceiveBuffer, headerBytes, footerBytes, default(IncomingBorder));
	}

	/// <summary>
	/// A chunk whose first byte is 72 reports motion over the whole frame, and repeats of it raise
	/// the event again. Any other first byte raises one stopped event, and only after motion, so
	/// idle chunks in a row stay silent.
	/// </summary>
	private void HandleChunk(ByteDataChunk x)
	{
		if (x[0] == 72)
		{
			_motionActive = true;
			base.RaiseMotionDetected(_fullFrameArea);
		}
		else if (_motionActive)
		{
			_motionActive = false;
			base.RaiseMotionStopped();
		}
	}
}
public class PacketHeader5
{
	public readonly int MarkerByte;

	public readonly byte[] MarkerBytes;

	public readonly int PayloadLength;

	public readonly byte Flags;

	public readonly int Sequence;

	public PacketHeader5(byte[] bytes, int start, int length)
	{
		MarkerByte = bytes[start];
		MarkerBytes = new byte[1];
		MarkerBytes[0] = bytes[start];
		// A little-endian 16-bit length at offsets 1 and 2, plus the fixed 23 header bytes. For
		// example, bytes 0x10 and 0x02 give 0x0210 = 528, and 528 + 23 = 551.
		PayloadLength = (bytes[start + 1] | (bytes[start + 2] << 8)) + 23;
		Flags = bytes[start + 3];
		// A little-endian 16-bit value at offsets 5 and 6; the byte at offset 4 is not read.
		Sequence = bytes[start + 5] | (bytes[start + 6] << 8);
	}

	public static readonly int HeaderSize = 23;

	public static readonly int Version = 1;

	public static readonly byte[] ProtocolMarker = new byte[1] { 1 };
}
/// <summary>
/// Pairs a chunk handler with the message type byte that selects it.
/// </summary>
public class MessageHandlerEntry
{
	public Action<ByteDataChunk> Handler;

	public byte MessageType;

	public MessageHandlerEntry(Action<ByteDataChunk> action, byte trigger)
	{
		Handler = action;
		MessageType = trigger;
	}
}
