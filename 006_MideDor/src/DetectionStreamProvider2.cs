/*
 * Opens a camera's standard RTSP channel on port 554 and feeds each incoming data chunk to a
 * motion-detection helper when camera motion detection is enabled.
 */
using System;
using System.Windows;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using MideDor.DevCon.CNB.Models.LDC3050IR.Detection;

internal class DetectionStreamProvider2 : CameraStreamBase
{
	private CNB_LDC3050IR_DetectionHelper detectionHelper;

	public DetectionStreamProvider2(ConnectionParameters conParams, SubStreamParameters subParams) : 
		base(conParams, subParams)
	{ }

	protected override string GetStreamPath()
	{
		string pathFormat = "/StdCh{0}";
		// Primary maps to channel 1, any other type to 2.
		return string.Format(pathFormat, SubParams.StreamType == StreamTypes.Primary ? 1 : 2);
	}

	protected override int GetRtspPort()
	{
		return 554;
	}

	protected override void ProcessFrame(ByteDataChunk data, bool isKeyFrame, double timestamp)
	{
		if (data == null)
			return;

		if (conParams.IsCamMDEnabled)
		{
			if (detectionHelper == null)
			{
				// Created lazily on the first chunk; its results reach base.OnDetection and
				// base.OnNoMDActivity.
				detectionHelper = new CNB_LDC3050IR_DetectionHelper(conParams, new Action<Rect[]>(base.OnDetection), new Action(base.OnNoMDActivity), false);
				detectionHelper.Initialize();
			}
			detectionHelper.ProcessDetectionData(data);
		}
	}
}
