/*
 * Controls a network camera over HTTP and parses the streams it sends back. PtzCameraControl
 * probes the camera once in DetectCapabilities. The result picks either motorized-lens mode, which
 * POSTs XML bodies to stw.cgi, or ptz.cgi GET mode. In GET mode, step moves and step zooms send a
 * start request, wait a second, then call Stop, which reads CurrentAction to choose the stop
 * request. ChunkStreamReader cuts length-prefixed chunks out of a buffered stream, and
 * MotionDetectionStream turns pattern-framed chunks into motion reports or clears. PacketHeader4
 * decodes a fixed-size header, and ChannelHandler pairs a callback with a channel id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.XPath;
using Gardalor.Core;
using Gardalor.IpDevices;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Data;
using Basic.Device.Ptz;
using Basic.Device.Ptz.Enums;
using Basic.Device.Video;
using Basic.Drawing;
using Basic.IO;
using Basic.Logging;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Utils;
using Basic.Utils.Network;
using Basic.Utils.Time;
using Basic.Utils.Xml;
using System.Windows;


/// <summary>
/// Call DetectCapabilities before zooming, because it sets the lens mode that the zoom methods
/// branch on.
/// </summary>
public class PtzCameraControl : PtzControllerBase
{
	/// <summary>
	/// The placeholder takes a signed speed from GetLensSpeed: positive for zoom in, negated for
	/// zoom out.
	/// </summary>
	private const string ZoomRequestTemplate = "<StartMotorizedLensSetup><Mode>0</Mode><PTZ><ZoomReal>{0}</ZoomReal></PTZ><AF>0</AF></StartMotorizedLensSetup>";
	
	private const string FocusRequestTemplate = "<StartMotorizedLensSetup><Mode>1</Mode><PTZ><FocusReal>{0}</FocusReal></PTZ><AF>0</AF></StartMotorizedLensSetup>";
	
	/// <summary>
	/// Only DetectCapabilities sets this; until it succeeds, the step-zoom methods take the GET
	/// path.
	/// </summary>
	private bool motorizedLensMode;

	/// <summary>
	/// Stop reads this to pick which request to send. ZoomTele, ZoomWide, presets and focus calls
	/// leave it unchanged, so a Stop after them acts on the last move or zoom recorded.
	/// </summary>
	protected PtzAction CurrentAction;
	
	protected string CgiPath = "cgi-bin/";

	public PtzCameraControl(ConnectionParameters conParams) : base(conParams)
    {
		base.InitPresets(20);
	}

	public override void DetectCapabilities()
	{
		// A null reply, or one matching "Not Implemented", selects the ptz.cgi GET capabilities in
		// the else branch.
		string s = CameraCommandSender.ExecuteGetRequest(
					base.HttpSession, base.ConParams,
					"/stw-cgi/ptzcontrol.cgi");

		if (s != null && !s.IsMatch("Not Implemented"))
		{
			base.PtzCapabilities.MaxMinZoomSupports =
			base.PtzCapabilities.ZoomSupports = true;
			motorizedLensMode = true;
			// The enum's zero value is written to both direction sets in lens mode.
			base.PtzCapabilities.SupportedStepMoveDirections = default(PanTiltDirection);
			base.PtzCapabilities.SupportedContiniousMoveDirections = default(PanTiltDirection);
			base.PtzCapabilities.AutoFocusSupports = true;
			base.PtzCapabilities.ManualFocusSupports = true;
		}
		else
		{
			// The chained assignment sets all three flags to true.
			base.PtzCapabilities.MaxMinZoomSupports =
			base.PtzCapabilities.ZoomSupports =
			base.PtzCapabilities.HomePositionSupports = true;
			base.PtzCapabilities.ContiniousZoomSupports = true;
			base.PtzCapabilities.SupportedStepMoveDirections = PanTiltDirection.All;
		}
	}

	public override string[] GetPresetsNames()
	{
		return PresetsNames;
	}

	public override void SetPresetPosition(int index)
	{
		// The preset's name from PresetsNames, not the index, goes into the query, so index must
		// be a valid position in that array.
		HttpRequestFactory.SendGetRequest(base.GetConnection(),
			((object)$"{base.GetBaseUrl()}{CgiPath}ptz.cgi?movepresetno={PresetsNames[index]}"
			).ToString(), issuppressException: false, isReplaceIllegalUriChars: true);
	}

	public override void Stop()
	{
		// Any other action sends no request.
		switch (this.CurrentAction)
		{
			case PtzAction.MoveStep:
				StopMove();
				break;
			case PtzAction.ZoomInStep:
				StopZoom();
				break;
			case PtzAction.ZoomOutStep:
				StopZoom();
				break;
		}
	}

	private void StopMove()
	{
		HttpRequestFactory.SendGetRequest(base.GetConnection(),
			((object)$"{base.GetBaseUrl()}{CgiPath}ptz.cgi?mode=ptz&move=stop").ToString(), issuppressException: false, isReplaceIllegalUriChars: true);
	}

	private void StopZoom()
	{
		HttpRequestFactory.SendGetRequest(base.GetConnection(),
			((object)$"{base.GetBaseUrl()}{CgiPath}ptz.cgi?zoom=stop").ToString(), issuppressException: false, isReplaceIllegalUriChars: true);
	}

	/// <summary>
	/// Blocks the calling thread for about one second between the move and the stop request.
	/// </summary>
	public override void StepMove(int xPercentOffsetFromCenter, int yPercentOffsetFromCenter)
	{
		CurrentAction = PtzAction.MoveStep;
		string s = BuildMoveUri(xPercentOffsetFromCenter, yPercentOffsetFromCenter);
		HttpRequestFactory.SendGetRequest(base.GetConnection(), s,
			issuppressException: false, isReplaceIllegalUriChars: true);

		ThreadAborter.Sleep(1000);

		Stop();
	}

	protected override void StepMoveWithoutStop(int xPercentOffsetFromCenter, int yPercentOffsetFromCenter)
	{
		CurrentAction = PtzAction.MoveStep;
		string s = BuildMoveUri(xPercentOffsetFromCenter, yPercentOffsetFromCenter);
		HttpRequestFactory.SendGetRequest(base.GetConnection(), s,
			issuppressException: false, isReplaceIllegalUriChars: true);
	}

	public override void StepZoomIn(int zoomPercent)
	{
		CurrentAction = PtzAction.ZoomInStep;
		string uri;
		if (motorizedLensMode)
		{
			// For example, zoomPercent 50 gives speed 10, so ZoomReal is 10 here and -10 in
			// StepZoomOut.
			string payload = string.Format(ZoomRequestTemplate, GetLensSpeed(zoomPercent));
			RequestBody data = new RequestBody(payload);
			CameraCommandSender.ExecutePostRequest(HttpSession, ConParams, $"/{CgiPath}stw.cgi", data);
		}
		else
		{
			uri = BuildZoomUri(zoomPercent, ZoomAction.In);
			HttpRequestFactory.SendGetRequest(base.GetConnection(), uri,
				issuppressException: false, isReplaceIllegalUriChars: true);
			ThreadAborter.Sleep(1000);
			Stop();
		}
	}

	/// <summary>
	/// Maps a percent onto three speeds: above 70 gives 100, 31 to 70 gives 10, and anything else,
	/// including zero or negative input, gives 1.
	/// </summary>
	private static int GetLensSpeed(int zoomPercent)
	{
		if (zoomPercent > 70)
			return 100;
		if(zoomPercent>30)
			return 10;
		return 1;
	}

	public override void StepZoomOut(int zoomPercent)
	{
		CurrentAction = PtzAction.ZoomOutStep;
		string uri;
		// Lens mode sends a single POST with no sleep and no Stop.
		if (motorizedLensMode)
		{
			string payload =string.Format(ZoomRequestTemplate, -GetLensSpeed(zoomPercent));
			RequestBody data = new RequestBody(payload);
			CameraCommandSender.ExecutePostRequest(HttpSession, ConParams, $"/{CgiPath}stw.cgi", data);
		}
		else
		{
			uri = BuildZoomUri(zoomPercent, ZoomAction.Out);
			HttpRequestFactory.SendGetRequest(base.GetConnection(), uri,
				issuppressException: false, isReplaceIllegalUriChars: true);
			ThreadAborter.Sleep(1000);
			Stop();
		}
	}

	/// <summary>
	/// Focus always uses the POST path, whatever mode DetectCapabilities chose.
	/// </summary>
	public override void FocusFar(int farPercent)
	{
		string payload = string.Format(FocusRequestTemplate, GetLensSpeed(farPercent));
		RequestBody data = new RequestBody(payload);
		CameraCommandSender.ExecutePostRequest(HttpSession, ConParams, $"/{CgiPath}stw.cgi", data);
	}

	public override void FocusNear(int nearPercent)
	{
		string payload = string.Format(FocusRequestTemplate, - GetLensSpeed(nearPercent));
		RequestBody data = new RequestBody(payload);
		CameraCommandSender.ExecutePostRequest(HttpSession, ConParams, $"/{CgiPath}stw.cgi", data);
	}

	/// <summary>
	/// Records the same action as a step zoom, so a later Stop sends zoom=stop to end the
	/// continuous zoom.
	/// </summary>
	protected override void ContinuousZoomIn(int zoomPercent)
	{
		CurrentAction = PtzAction.ZoomInStep;
		string z = BuildZoomUri(zoomPercent, ZoomAction.In);
		HttpRequestFactory.SendGetRequest(base.GetConnection(), z,
			issuppressException: false, isReplaceIllegalUriChars: true);
	}

	protected override void ContinuousZoomOut(int zoomPercent)
	{
		CurrentAction = PtzAction.ZoomOutStep;
		string z = BuildZoomUri(zoomPercent, ZoomAction.Out);
		HttpRequestFactory.SendGetRequest(base.GetConnection(), z,
			issuppressException: false, isReplaceIllegalUriChars: true);
	}

	public override void ZoomTele()
	{
		HttpRequestFactory.SendGetRequest(base.GetConnection(),
			((object)$"{base.GetBaseUrl()}{CgiPath}ptz.cgi?zoom=in").ToString(),
			issuppressException: false, isReplaceIllegalUriChars: true);
	}

	public override void ZoomWide()
	{
		HttpRequestFactory.SendGetRequest(base.GetConnection(),
			((object)$"{base.GetBaseUrl()}{CgiPath}ptz.cgi?zoom=out").ToString(),
			issuppressException: false, isReplaceIllegalUriChars: true);
	}

	public override void MoveToHome()
	{
		HttpRequestFactory.SendGetRequest(base.GetConnection(),
			((object)$"{base.GetBaseUrl()}{CgiPath}ptzhome.cgi?action=start").ToString(),
			issuppressException: false, isReplaceIllegalUriChars: true);
	}

	public override void SetAutoFocus()
	{
		string payload = "<StartMotorizedLensSetup><Mode>2</Mode><AF>1</AF><FocusArea><Enable>0</Enable></FocusArea></StartMotorizedLensSetup>";
		RequestBody data = new RequestBody(payload);
		CameraCommandSender.ExecutePostRequest(HttpSession, ConParams, $"/{CgiPath}stw.cgi", data);
	}

	/// <summary>
	/// Joins a direction word from MoveDirections with one speed for both axes.
	/// </summary>
	private string BuildMoveUri(int xPercentOffsetFromCenter, int yPercentOffsetFromCenter)
	{
		PtzAction moveDirection = PtzDirectionHelper.GetMoveDirection(xPercentOffsetFromCenter, yPercentOffsetFromCenter);
		CalculateStepSpeeds(xPercentOffsetFromCenter, yPercentOffsetFromCenter, out var stepX, out var stepY);
		
		int speed = Math.Max(stepX, stepY);
		// The indexer throws KeyNotFoundException for any action outside the eight keys in
		// MoveDirections.
		string dir = MoveDirections[moveDirection];
		string uriPart = $"{base.GetBaseUrl()}{CgiPath}ptz.cgi?mode=ptz&move={dir}&speed={speed}";
		return uriPart;
	}

	protected virtual void CalculateStepSpeeds(int xOffsetPercent, int yOffsetPercent, out int stepX, out int stepY)
	{
		stepX = 0;
		stepY = 0;
		// Integer division maps a nonzero offset to 2 through 6: |1| gives 198/99 = 2, |50| gives
		// 394/99 = 3, |100| gives 594/99 = 6. A zero axis stays 0, so Math.Max in BuildMoveUri
		// takes the other axis.
		if (xOffsetPercent != 0)
			stepX = (194 + 4 * (Math.Abs(xOffsetPercent) )) / 99;
		if (yOffsetPercent != 0)
			stepY = (194 + 4 * (Math.Abs(yOffsetPercent) )) / 99;
	}

	private string BuildZoomUri(int zoomPercent, ZoomAction zoom)
	{
		// With integer division, zoomPercent 0 gives 94/99 = 0, 1 gives 1, 50 gives 344/99 = 3,
		// and 100 gives 6.
		int speed = (94 + 5 * (Math.Abs(zoomPercent) )) / 99;
		string uriPart = $"{base.GetBaseUrl()}{CgiPath}ptz.cgi?zoom={((zoom == ZoomAction.In) ? "in" : "out")}&speed={speed}";
		return uriPart;
	}

	/// <summary>
	/// Diagonal tokens put the horizontal part first, such as UpLeft mapping to "leftup".
	/// </summary>
	private static readonly Dictionary<PtzAction, string> MoveDirections = new Dictionary<PtzAction, string>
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
			PtzAction.UpLeft,
			"leftup"
		},
		{
			PtzAction.DownLeft,
			"leftdown"
		},
		{
			PtzAction.UpRight,
			"rightup"
		},
		{
			PtzAction.DownRight,
			"rightdown"
		}
	};
}

/// <summary>
/// Loops until one whole chunk is buffered and fills the shared Chunk member with its body.
/// </summary>
public class ChunkStreamReader : BufferedStreamParser
{
	public ChunkStreamReader(Stream strm)
		: base(strm)
	{
	}

	public ByteDataChunk ReadChunk()
	{
		// Cleared on each call, so a header from the previous chunk is not reused.
		ChunkLength = -1;
		HeaderText = string.Empty;

		while (true)
		{
			// ChunkLength counts an 8-byte prefix that the body skips. For example, ChunkLength
			// 108 at ReadOffset 0 gives BeginOffset 8, Length 100 and a new ReadOffset of 108.
			if (AvailableBytes >= ChunkLength && HeaderFound)
			{
				Chunk.BeginOffset = ReadOffset + 8;
				Chunk.Length = ChunkLength - 8;
				ReadOffset += ChunkLength;
				AvailableBytes = FilledBytes - ReadOffset;
				HeaderFound = false;
				return Chunk;
			}

			// A header is parsed only when strictly more than HeaderSize bytes are unread.
			if (AvailableBytes > HeaderSize && !HeaderFound)
			{
				HeaderFound = TryReadHeader();
			}

			// When the body is already complete, continue goes back to the return branch without
			// reading the stream.
			if (HeaderFound)
			{
				if (AvailableBytes >= ChunkLength)
				{
					continue;
				}
			}

			// When under 102400 bytes are free at the buffer's tail, unread bytes are moved to the
			// start, so later reads append after them.
			if (BufferCapacity - FilledBytes < 102400)
			{
				if (AvailableBytes != 0 && ReadOffset != 0)
				{
					// The copy runs only if the unread span lies within DataBuffer; otherwise the
					// read fails with an exception.
					if(AvailableBytes + ReadOffset <= DataBuffer.Length)
						Buffer.BlockCopy(DataBuffer, ReadOffset, DataBuffer, 0, AvailableBytes);
					else
                        throw new Exception($"Ошибка: {AvailableBytes} + {ReadOffset} > {DataBuffer.Length}");
				}
				ReadOffset = 0;
				FilledBytes = AvailableBytes;
			}

			// The loop leaves only by returning a chunk or by an exception.
			ReadFromStream(102400);
		}
	}
}


/// <summary>
/// Reads motion-monitor chunks from the camera's control.cgi and reports motion for the whole
/// frame.
/// </summary>
public class MotionDetectionStream : HttpEventStreamBase
{
	private bool motionActive;

	/// <summary>
	/// A normalized rectangle covering the whole frame, sent with every report.
	/// </summary>
	private Rect[] fullFrameRegion = new Rect[1]
	{
		new Rect(0.0, 0.0, 1.0, 1.0)
	};

	public MotionDetectionStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}

	protected override bool PrepareUrl()
	{
		// The port defaults to "80" when the address has none; int.Parse throws on a non-numeric
		// port.
		cameraHost = NetworkAddressHelper.SelectPart(conParams.Address, AddressPart.NameAddress, conParams.Address);
		cameraHttpPort = int.Parse(NetworkAddressHelper.SelectPart(conParams.Address, AddressPart.Port, "80"));
		queryString = "/cgi-bin/control.cgi?msubmenu=motion&action=monitor";
		requestUrl = $"http://{cameraHost}:{cameraHttpPort}{queryString}";
		// Reset on each prepare so a new connection starts with no motion active.
		motionActive = false;
		return base.PrepareUrl();
	}

	/// <summary>
	/// Has no exit condition; it ends only when ReadChunk or a handler throws.
	/// </summary>
	protected override void ProcessIncomingChunks()
	{
		TransportParserBase item = ObjectCaster.Cast<TransportParserBase>(TransportParser);
		while (true)
		{
			ByteDataChunk chunk = item.ReadChunk();
			HandleChunk(chunk);
		}
	}

	protected override TransportBuilder CreateFramingPattern()
	{
		// Chunks start after the first byte pattern and end at the CR LF pattern.
		byte[] array = new byte[7] { 109, 111, 116, 105, 111, 110, 58 };
		byte[] array2 = new byte[2] { 13, 10 };
		return new BorderPatternBuilder(SourceStream, array, array2, default(IncomingBorder));
	}

	private void HandleChunk(ByteDataChunk chunk)
	{
		// A chunk whose first byte is 'H' reports motion every time it arrives, even while motion
		// is already active.
		if(chunk[0]=='H')
		{
			motionActive = true;
			ReportMotion(fullFrameRegion);
		}
		else
		{
			// A clear is sent only on the change from active to inactive, not once per chunk.
			if (motionActive)
			{
				motionActive = false;
				ClearMotion();
			}
		}
	}
}

/// <summary>
/// Decodes a 23-byte header; data must hold at least seven bytes from offset, or the indexing
/// throws.
/// </summary>
public class PacketHeader4
{
	public static readonly int HeaderSize = 23;
	public readonly int HeaderId;
	public readonly byte[] HeaderIdBytes;
	public readonly int PayloadLength;
	public readonly byte Flags;
	public readonly int Sequence;
	public static readonly int Version = 1;
	public static readonly byte[] VersionBytes= new byte[1] { 1 };
	
	public PacketHeader4(byte[] data, int offset, int length)
	{
		HeaderId = data[offset];
		HeaderIdBytes = new byte[1];
		HeaderIdBytes[0] = data[offset];
		// Little-endian 16-bit length plus HeaderSize gives the whole packet size; bytes 0x10,
		// 0x00 give 16 + 23 = 39.
		PayloadLength = (data[offset + 1] | (data[offset + 2] << 8)) + HeaderSize;
		Flags = data[offset + 3];
		// Sequence is little-endian from bytes 5 and 6; byte 4 is not read.
		Sequence = (data[offset + 5] | (data[offset + 6] << 8));
	}
}

/// <summary>
/// Pairs a chunk callback with the byte id of the channel it serves; both fields stay public and
/// writable.
/// </summary>
public class ChannelHandler
{
	public Action<ByteDataChunk> OnChunkReceived;

	public byte ChannelId;

	public ChannelHandler(Action<ByteDataChunk> handler, byte channelId)
	{
		OnChunkReceived = handler;
		ChannelId = channelId;
	}
}
