/*
 * Defines two live-stream providers for one camera family. The MJPEG stream requests a fixed HTTP
 * path and hands each header chunk to HeaderParser together with a multipart boundary. The MPEG-4
 * stream accepts three connection types and finds its RTSP port by asking the camera's IP settings
 * page. If the reply has no port, it falls back to 554.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Exceptions;
using Basic.Protocols.RtspRtp.Rtsp;

internal class MjpegLiveStream : MjpegHttpStreamBase
{
	public MjpegLiveStream(ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
		: base(conParams, subParams)
	{ }

	protected override String GetRequestPath()
	{
		return "/video?submenu=mjpg";
	}

	protected override void ProcessChunk(ByteDataChunk headerResponse, String statusLine, Dictionary<String, String> headers)
	{
		// Only the raw header chunk is parsed here; the status line and header dictionary the base
		// class supplies are not consulted.
		HeaderParser.ParseHeader(headerResponse, true, BOUNDARY);
	}
}

internal class Mpeg4LiveStream : BaseFrameProvider2
{
	/// <summary>
	/// Port lookups go through this requester, built with false, rather than any requester held by
	/// the base class.
	/// </summary>
	private readonly HttpRequester _emptyCameraAuth = new HttpRequester(false);

	public Mpeg4LiveStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		ConnectionsTypes = new List<ConnectionType>() { ConnectionType.MpegAuto, ConnectionType.STDHTTP, ConnectionType.HttpTunneling };
	}

	protected override String GetRequestPath()
	{
		return "/mpeg4/media.smp";
	}

	protected override Int32 GetRtspPort()
	{
		String result = CameraCommandSender.ExecuteGetRequest(_emptyCameraAuth, ConParams, "/cgi-bin/basic.cgi?msubmenu=ip&action=view");

		// The bool result can be ignored because a failed match already leaves 554 in the out
		// value.
		TryParseRtspPort(result, out int wnRtspPort);
		return wnRtspPort;
	}

	internal static Boolean TryParseRtspPort(string result, out int wnRtspPort)
	{
		// Matching ignores case and takes only the first hit. For example, a reply containing
		// "RTSP_Port:8554" yields 8554.
		System.Text.RegularExpressions.Match match_ = Regex.Match(result, @"rtsp_port:(?<rtspPort>\d+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		if (!match_.Success)
		{				
			// На случай если будет ошибка следует установить номер порта как стандартный - 554
			wnRtspPort = 554;
			return false;
		}
		// Since \d+ has no length limit, a digit run too large for Int32 makes Parse throw instead
		// of returning false.
		wnRtspPort = Int32.Parse(match_.Groups["rtspPort"].Value);
		return true;
	}
}
