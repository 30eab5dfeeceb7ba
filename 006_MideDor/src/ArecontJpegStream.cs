/*
 * Reads a camera's MJPEG pictures over an HTTP multipart connection and pushes each assembled
 * frame on. OpenStream opens the HttpStreamClient, CreateRtpParser wraps its response stream and
 * headers, PlaybackLoop reads parts until cancelled and hands each one to ProcessChunk, and
 * ClearSources closes the connection. Connection is shared state, so OpenStream has to run before
 * CreateRtpParser and ClearSources.
 */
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
using System.Threading;
using Gardalor.Frames.Video;
// The path builder of this pair (MediaPathBuilder.cs; the left-out Plugin.cs's older pair builds on it too).
using ArecontUrlBuilder = MediaPathBuilder;



public class ArecontJpegStream : FrameProviderBase9
{
	protected HttpStreamClient Connection;

	private FrameAssembler3 _frameProcessor;

	private readonly ArecontUrlBuilder _urlBuilder;

	private readonly IFrameContext _ptzSupport = new PlainVideoCodec();

	private readonly Regex _digitsRegex = new Regex("\\d+", RegexOptions.Compiled);

	public ArecontJpegStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		_urlBuilder = new ArecontUrlBuilder(conParams);
	}

	protected override bool OpenStream(CancellationToken token)
	{
		// Called before ipAddress and port are read just below, so those values reflect it.
		SetServerAndPort(80);
		string serverMediaStreamPath = _urlBuilder.CreateMediaPath(base.conParams, base.subParams);
		string ipAddress = base.ipAddress;
		int port = base.port;
		NetworkCredential authInformation = credentials;
		HttpRequestSettings requestSettings = new HttpRequestSettings();
		// Sends the credentials with the first request instead of waiting for a challenge.
		requestSettings.PreemptiveAuth = true;
		Connection = new HttpStreamClient(ipAddress, port, serverMediaStreamPath, authInformation, ConnectionParametersExtensions.IsSecureConnectionEnabled(conParams), requestSettings, UsesIpv6);
		Connection.Open();
		return true;
	}

	protected override void PlaybackLoop(CancellationToken token)
	{
		// A fresh assembler for each loop run, wired to PushFrame before any chunk is read.
		_frameProcessor = new FrameAssembler3(memoryManager);
		_frameProcessor.FrameReceived += PushFrame;
		HttpMultipartParser enumerator = new HttpMultipartParser();
		((IParser)enumerator).InitializeParameters(frameSource);
		while (!token.IsCancellationRequested)
		{
			ByteDataChunk chunk = enumerator.ReadChunk(token);
			ProcessChunk(chunk, enumerator.ContentType, enumerator.Headers);
		}
	}

	protected override ChunkParser CreateRtpParser()
	{
		return new ParserConfigurationStore(Connection.ResponseStream, Connection.ResponseHeaders, null);
	}

	protected override void ClearSources()
	{
		Connection.Close();
	}

	protected void ProcessChunk(ByteDataChunk chunk, string contentType, Dictionary<string, string> headers)
	{
		int num = 0;
		// The first digit run of the etag header, minus one, picks the channel: "\"3\"" gives 2.
		// No etag or no digits keeps 0, while a value of 0 gives -1 and throws.
		if (headers.TryGetValue("etag", out var value))
		{
			Match match = _digitsRegex.Match(value);
			if (match.Success)
			{
				num = int.Parse(match.Value) - 1;
				if (num < 0)
				{
					throw new IndexOutOfRangeException("channelIndex");
				}
			}
		}
		// Only parts whose content type contains jpeg or image, in any letter case, are submitted;
		// all other parts are dropped.
		if (contentType.IndexOf("jpeg", StringComparison.OrdinalIgnoreCase) != -1 || contentType.IndexOf("image", StringComparison.OrdinalIgnoreCase) != -1)
		{
			FrameAssembler3 obj = GetFrameProcessor(num);
			obj.Submit(chunk, true, _ptzSupport);
		}
	}

	// The built base hands on one picture stream: every sensor's part goes to it.
	private FrameAssembler3 GetFrameProcessor(int channelIndex)
	{
		return _frameProcessor;
	}
}
