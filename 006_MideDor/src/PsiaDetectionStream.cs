/*
 * Reads the device's event alert stream as multipart data and hands every chunk, decoded as UTF-8
 * text, to a PSIA_DetectionHelper that reports motion through OnMotionDetected and
 * OnMotionFinished. StartDetection builds and initializes the helper before the base starts the
 * stream. ReleaseDetection frees it before the base teardown, so HandleDataChunk expects chunks
 * only between those two calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using MideDor.DevCon.PSIA.Detection;

class PsiaDetectionStream : VideoStreamBase
{
    private PSIA_DetectionHelper _detectionHelper;

    protected PsiaClient connectionHelper;

    public PsiaDetectionStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Parts of the alert stream are split on the literal boundary bytes set here.
        MultipartBoundary.SetBoundary(Encoding.UTF8.GetBytes("boundary"));
        connectionHelper = new PsiaClient(conParams);
    }

    protected override string GetAlertStreamPath()
    {
        return String.Format("/{0}/Custom/Event/notification/alertStream", connectionHelper.PathPrefix);
    }

    protected override bool StartDetection()
    {
        // Channel 0 is treated as channel 1 when the motion detection id is resolved.
        int nch = ConParams.ChannelNum == 0 ? 1 : ConParams.ChannelNum;
        string suffix = connectionHelper.GetMotionDetectionChannelId(nch);
        _detectionHelper = CreateDetectionHelper(suffix);
        _detectionHelper.Initialize();
        return base.StartDetection();
    }

    protected virtual PSIA_DetectionHelper CreateDetectionHelper(string suffix)
    {
        return new PSIA_DetectionHelper(ConParams, OnMotionDetected, OnMotionFinished, suffix,
            connectionHelper.PathPrefix);
    }

    protected override void ReleaseDetection()
    {
        if (_detectionHelper != null)
        {
            _detectionHelper.FreeResources();
            // Cleared so that a repeated release skips the helper.
            _detectionHelper = null;
        }

        base.ReleaseDetection();
    }

    protected override void HandleDataChunk(ByteDataChunk buffer, string ct, Dictionary<string, string> headersDict)
    {
        string str = Encoding.UTF8.GetString(buffer.Buffer, buffer.BeginOffset, buffer.Length);
        _detectionHelper.ProcessDetectionData(str);
    }
}
