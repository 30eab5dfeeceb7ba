/*
 * Reads a PSIA camera's alert stream and passes each multipart chunk to a detection helper as
 * ASCII text. StartStream creates and initializes that helper before starting the base stream.
 * processData uses the helper while the stream runs, and StopStream frees it before stopping the
 * base.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Gardalor.Common;
using Gardalor.Core;
using Gardalor.DevicePanel;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using MideDor.DevCon.PSIA.Detection;

internal class PsiaAlertStreamSource : AlertStreamSourceBase
{
	private PSIA_DetectionHelper _detectionHelper;
	private readonly PsiaClient _httpHelper;

	public PsiaAlertStreamSource(ConnectionParameters conParams, SubStreamParameters subParams)
		:base(conParams, subParams)
	{
		MultipartParser.SetArrayRef(Encoding.ASCII.GetBytes("boundary"));
		_httpHelper = new PsiaClient(conParams);
	}

	protected override string AlertStreamPath()
	{
		return @"/PSIA/Custom/Event/notification/alertStream";
	}

	/// <summary>
	/// Инициирует строк-н. процесс получения данных детектора AnalyticsHost
	/// </summary>
	protected override bool StartStream()
	{
		// Channel number 0 is requested as channel 1; any other value passes through unchanged.
		var channel = base.ConParams.ChannelNum == 0 ? 1 : base.ConParams.ChannelNum;

		var pSIAID = _httpHelper.GetPSIA_AnalyticsHostService(channel);
		// The helper is set up and initialized before base.StartStream, so it already exists when
		// the first chunk reaches processData.
		_detectionHelper = new PSIA_DetectionHelper(base.ConParams, updateDetectionData, onDetectionTimeout, pSIAID);

		_detectionHelper.Initialize();

		return base.StartStream();
	}

	protected override void StopStream()
	{
		if (_detectionHelper != null)
		{
			_detectionHelper.FreeResources();
			// Nulling the field after freeing makes a second StopStream call skip the helper
			// instead of freeing it again.
			_detectionHelper = null;
		}

		base.StopStream();
	}

	/// <summary>
	/// Обработчик получения данных SDK детектора . AnalyticsHost
	/// </summary>
	protected override void processData(ByteDataChunk sourceData, string strHtmlHeader, Dictionary<string, string> multiPartHeader)
	{
		// Only the chunk's own range of the buffer is decoded. _detectionHelper is null until
		// StartStream sets it.
		var text = Encoding.ASCII.GetString(sourceData.Buffer, sourceData.BeginOffset, sourceData.Length);
		_detectionHelper.ProcessDetectionData(text);
	}
}
