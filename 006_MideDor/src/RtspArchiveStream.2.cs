/*
 * Plays a device's recorded video over RTSP from /recording/play.smp on the standard RTSP port
 * 554, using DeviceRecordingClient for the HTTP queries. The constructor sets the connection order
 * to video first. InitializeStream asks the device for the recording encoding, runs the base
 * initialization, and then reads the speed back from the RTSP client. Sessions are built as
 * ArchiveRtspSession.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;

internal class RtspArchiveStream : MelnonexStreamBase
{
	private readonly DeviceRecordingClient _recordingClient;
	public static readonly double[] AvailableSpeeds = {1, 2, 3, 4, 5};

	public RtspArchiveStream(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
	{
		_recordingClient = new DeviceRecordingClient(conParams);
		DynacolorStreamConfig._88reVOkql2oNAGmU4BgXuBXtAQG(RtspProtocolConnectionOrder.VideoFirst);
	}

	protected override bool InitializeStream()
	{
		// Runs before base.InitializeStream, so any format-dependent step in it sees the device's
		// current encoding.
		DynacolorStreamConfig.VideoFormat = _recordingClient.GetCurrentVideoStreamFormat();

		bool result = base.InitializeStream();
		RtspClient client = _IYVyBlsg8AzEOKY1tAWE1pKyLw6 as RtspClient;
		if (client == null)
		{
			// Stops initialization when the client field is not an RtspClient, rather than going
			// on with null.
			throw new NoNullAllowedException("Не удалось преобразовать тип Rtsp-клиента");
		}
		// Copies the client's speed into ArchiveSubParams, which GetSpeedString later formats.
		ArchiveSubParams.Speed = client._osCvH9Je7zdj31or49se9bLefDf();
		return result;
	}

	protected override string GetStreamPath()
	{
		string path = "/recording/play.smp";
		return path;
	}

	protected override ArchiveRtspParameters _VNXA3n7Bhn5l5NA30iAmsaar8SQB(FrameSink sink)
	{
		return new ArchiveRtspSession(sink, _gIx8dCFqFhbTwwhwsgmALeqDB1e, _CqrbyttNbDYuQ2jMwLcp0wmvUXG, _mrxTlhqZwVAow23LARtiENbKlGn, _iPrKPvyTcehEGKkKmD9fPu1ul1w, null);
	}

	protected override List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
	{
		return _recordingClient.GetArchiveFragments(from, to);
	}

	protected override int GetDefaultPort()
	{
		return 554;
	}

	protected override TimeSpan GetTimeOffset()
	{
		// A zero offset means the fragment times are used without any shift.
		return new TimeSpan(0);
	}

	protected override string GetSpeedString()
	{
		// Invariant culture keeps a dot as the separator, so 1.5 becomes "1.5" on any locale.
		return ArchiveSubParams.Speed.ToString(CultureInfo.InvariantCulture);
	}
}
