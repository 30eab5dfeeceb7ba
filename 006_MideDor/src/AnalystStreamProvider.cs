/*
 * Reads an RTSP stream from the camera. It decodes the stream's XML metadata and passes each
 * notification to the camera's built-in analysts and, when enabled, to a metadata motion-detection
 * helper. The constructor picks the analysts from the settings. Connect subscribes their events
 * and loads their areas before the base connection runs, and Disconnect removes those
 * subscriptions. While any analyst or metadata motion detection is active, the stream type is
 * switched to a variant that carries metadata. Any exception raised while parsing or dispatching
 * is logged together with the raw message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Protocols.RtspRtp.Rtsp;

internal class AnalystStreamProvider : RtspStreamBase
{
    private readonly RtspUrlResolver _urlResolver;
    private MideDor.DevCon.Uniview.Models.UniviewCam.Detection.UniviewCamMetadataMotionDetectionHelper _motionDetectionHelper;
    private bool _isMetadataMotionDetectionEnabled;
    private readonly List<RuleAnalystBase> _analysts = new List<RuleAnalystBase>();
    /// <summary>
    /// Built once and reused for every metadata chunk, so the serializer is not rebuilt for each
    /// message.
    /// </summary>
    private readonly XmlSerializer _metadataSerializer = new XmlSerializer(typeof(MetadataStream2));

    public AnalystStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        _urlResolver = new RtspUrlResolver(conParams, subParams);

        if (AnalystSettings.IsCameraBuiltInAnalystEnabled(base.ConParams, AnalystType.AreaIntrusion))
        {
            var fieldDetector = new AreaIntrusionRule(conParams, CameraInfoProvider.GetCgiCommandExecutor());
            _analysts.Add(fieldDetector);
        }
        if (AnalystSettings.IsCameraBuiltInAnalystEnabled(base.ConParams, AnalystType.LineCrossing))
        {
            var lineCrossing = new LineCrossingAnalyst2(conParams, CameraInfoProvider.GetCgiCommandExecutor());
            _analysts.Add(lineCrossing);
        }
        if (AnalystSettings.IsCameraBuiltInAnalystEnabled(base.ConParams, AnalystType.AudioDetector))
        {
            var audioDetector = new AudioDetectorRule();
            _analysts.Add(audioDetector);
        }
    }

    protected override bool Connect(CancellationToken b)
    {
        foreach (var analystDetector in _analysts)
        {
            // Paired with the removal in Disconnect, so a reconnect that follows Disconnect does
            // not add a second handler.
            analystDetector.AnalystEventReceived += base.SendCameraBuiltInAnalystEvent;
            analystDetector.LoadAreas();
        }

        // Evaluated again on each Connect, before the base connection. ProcessMetadata calls
        // _motionDetectionHelper whenever this flag is true, so the helper must be created in the
        // same branch.
        _isMetadataMotionDetectionEnabled = IsMetadataMotionDetectionEnabled();
        if (_isMetadataMotionDetectionEnabled )
        {
            _motionDetectionHelper = new MideDor.DevCon.Uniview.Models.UniviewCam.Detection.UniviewCamMetadataMotionDetectionHelper(
            base.ConParams, base.OnMotionDetected, base.OnMotionStopped);

            _motionDetectionHelper.Initialize();
        }

        return base.Connect(b);
    }

    protected override void Disconnect()
    {
        foreach (var analystDetector in _analysts)
        {
            analystDetector.AnalystEventReceived -= base.SendCameraBuiltInAnalystEvent;
        }
        base.Disconnect();
    }

    protected override NetworkStreamType GetNetworkStreamType()
    {
        var horisInputMode = base.GetNetworkStreamType();

        // For example, if the base returns StreamingRtpRtspVideo and one analyst exists, the
        // method returns StreamingRtpRtspMetadataVideo. Any other base type is returned unchanged.
        var sendAnalytics = _analysts.Count != 0;
        if (!sendAnalytics && !_isMetadataMotionDetectionEnabled )
            return horisInputMode;

        if (horisInputMode == NetworkStreamType.StreamingRtpRtspVideo)
            return NetworkStreamType.StreamingRtpRtspMetadataVideo;

        if (horisInputMode == NetworkStreamType.StreamingRtpRtpVideo)
            return NetworkStreamType.StreamingRtpRtpMetadataVideo;

        return horisInputMode;
    }

    protected override int GetRtspPort()
    {
        // Fixed to the standard RTSP port.
        return 554;
    }

    protected override string GetRtspUrl()
    {
        var url = _urlResolver.GetMediaPath();
        return url;
    }

    protected override void ProcessMetadata(ByteDataChunk b, bool c, double e)
    {
        if (b == null)
            return;

        // Decodes only the chunk's own slice of the buffer as UTF-8.
        var message = Encoding.UTF8.GetString(b.Buffer, b.BeginOffset, b.Length);

        try
        {
            MetadataStream2 message1;
            // With DTDs prohibited and no resolver, the camera's XML is not allowed to pull in
            // DTDs or external entities.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (StringReader reader = new StringReader(message))
            using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                message1 = (MetadataStream2) _metadataSerializer.Deserialize(xmlReader);

            foreach (var notification in message1.Event.NotificationMessages)
            {
                // Each notification goes to the motion helper first, then to every analyst in the
                // order they were added.
                if (_isMetadataMotionDetectionEnabled)
                    _motionDetectionHelper.ProcessDetectionData(notification.Message.Data);

                foreach (var analystDetector in _analysts)
                    analystDetector.HandleEvent(notification.Message.Data);
            }
        }
        catch (Exception e2)
        {
            // An exception thrown by one notification's handler also ends up here, and the
            // remaining notifications in that message are skipped.
            Logger.Error(e2,
                "Can't parse event metadata" + Environment.NewLine + "Metadata message: " + message);
        }
    }

    private bool IsMetadataMotionDetectionEnabled()
    {
        // Returning early here avoids a CGI query when camera motion detection is off in the
        // connection parameters.
        if (!conParams.IsCamMDEnabled)
            return false;

        var cgiCommandExecutor = CameraInfoProvider.GetCgiCommandExecutor();
        return MideDor.DevCon.Uniview.Models.UniviewCam.Detection.UniviewCamMetadataMotionDetectionHelper.IsMetadataMotionDetectionActive(cgiCommandExecutor, conParams);
    }
}
