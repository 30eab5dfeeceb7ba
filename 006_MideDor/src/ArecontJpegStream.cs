using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Codecs.VideoStreamTypes.Mjpeg;
using Gardalor.IpDevices.FormatProcessing;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Loggers;
using Basic.Parsers.Http;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;



/// <summary>
/// Reads a multipart HTTP stream of JPEG parts and hands each image part to the frame processor of
/// its channel.
/// </summary>
public class ArecontJpegStream : HttpCameraStreamBase
{
	protected FrameStreamSession Connection;

	private readonly ArecontUrlBuilder _urlBuilder;

	private readonly PtzSupport _ptzSupport = new DefaultPtzSupport();

	private readonly Regex _digitsRegex = new Regex("\\d+", RegexOptions.Compiled);

	public ArecontJpegStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		_urlBuilder = new ArecontUrlBuilder(conParams);
	}

	protected override bool StartConnection()
	{
		// Port 80 is used when the connection parameters give no port.
		SetDefaultPort(80);
		string text = _urlBuilder.CreateMediaPath(base.conParams, base.subParams);
		ArecontJpegStream obj = this;
		string ipAddress = Host;
		int port = Port;
		string serverMediaStreamPath = text;
		NetworkCredential authInformation = GetCredentials();
		StreamCallback obj2 = new StreamCallback();
		obj2.SetProcessRequests(isProcessRequests: true);
		obj.Connection = new FrameStreamSession(ipAddress, port, serverMediaStreamPath, authInformation, obj2, GetSessionOptions());
		Connection.Start();
		return true;
	}

	protected override void ReadFrames()
	{
		MultipartReader enumerator = ParserFactory.Create<MultipartReader>(InputStream);
		// Runs until the stream is asked to stop; ReadChunk blocks between parts.
		while (!IsStopping)
		{
			ByteDataChunk chunk = ((ByteChunkReader)enumerator).ReadChunk();
			ProcessChunk(chunk, enumerator.GetContentType(), enumerator.GetHeaders());
		}
	}

	protected override FrameParserBase CreateDataProvider()
	{
		return new MultipartFrameParser(Connection.GetStream(), Connection.GetStreamInfo(), new MultipartHeaderParser());
	}

	protected void ProcessChunk(ByteDataChunk chunk, string contentType, Dictionary<string, string> headers)
	{
		// Parts with no etag header, or an etag with no digits, go to channel 0.
		int num = 0;
		if (headers.TryGetValue("etag", out var value))
		{
			Match match = _digitsRegex.Match(value);
			if (match.Success)
			{
				// The first run of digits in the etag is a 1-based channel number, so an etag of
				// "2" maps to index 1. A value of 0 gives -1 and throws. Digits too large for an
				// int make int.Parse throw OverflowException.
				num = int.Parse(match.Value) - 1;
				if (num < 0)
				{
					throw new IndexOutOfRangeException("channelIndex");
				}
			}
		}
		// Parts whose content type holds neither "jpeg" nor "image" are dropped quietly.
		if (contentType.IndexOf("jpeg", StringComparison.OrdinalIgnoreCase) != -1 || contentType.IndexOf("image", StringComparison.OrdinalIgnoreCase) != -1)
		{
			FrameProcessorBase obj = GetFrameProcessor(num);
			// The buffer is copied because the reader may reuse the chunk memory for the next
			// part.
			obj.ProcessFrame(chunk, isCopyBuffer: true, _ptzSupport);
		}
	}
}
