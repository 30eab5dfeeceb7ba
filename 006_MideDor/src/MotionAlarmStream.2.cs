/*
 * Watches a camera's motion alarms through a streamed CGI feed. OpenStream first initializes the
 * detection helper, then sends a GET that turns alarm data on, and only then lets the base open
 * the alarmdata path. Each chunk received is decoded as UTF-8 text and passed to the helper, which
 * reports motion through OnMotionDetected and OnNoMotionDetected. ClearSources frees the helper
 * before the base cleans up.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

using Gardalor.RealTimeFrameProviding;

using Basic.Data;

using MideDor.DevCon.Sony.Models.SNC.Detection;
// The camera's multipart alarm-data stream is 003's HttpStreamProviderBase (as MotionDetectionProvider.cs), its request
// sender the built CgiWebClient.
using EventStreamBase = HttpStreamProviderBase;
using HttpRequestSender = CgiWebClient;

class MotionAlarmStream : EventStreamBase
{
	private readonly HttpRequestSender _alarmListByteCounter;
	private readonly SncMotionDetectionHelper _motionDetectionHelper;

	public MotionAlarmStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		_alarmListByteCounter = new HttpRequestSender(false);
		_motionDetectionHelper = new SncMotionDetectionHelper(conParams, OnMotionDetected, OnNoMotionDetected);
	}

	protected override bool OpenStream(CancellationToken token)
	{
		// The helper is ready and alarm output is switched on before the base starts reading, so
		// the first chunks can already be handled.
		_motionDetectionHelper.Initialize();

		RequestEventTransmission();

		return base.OpenStream(token);
	}

	protected override void ClearSources()
	{
		_motionDetectionHelper.FreeResources();

		base.ClearSources();
	}

	protected override string GetMediaPath()
	{
		return "/command/alarmdata.cgi?interval=1";
	}

	protected override void ProcessChunk(ByteDataChunk chunk, string APIName, Dictionary<string, string> paramValues)
	{
		// Only the chunk's own range, from BeginOffset for Length bytes, is decoded; APIName and
		// paramValues are not used.
		string data = System.Text.Encoding.UTF8.GetString(chunk.Buffer, chunk.BeginOffset, chunk.Length);
		_motionDetectionHelper.ProcessDetectionData(data);
	}

	private void RequestEventTransmission()
	{
		HttpRequestHelper.ExecuteGetRequest(_alarmListByteCounter, conParams, "/command/system.cgi?AlarmData=on");
	}
}
