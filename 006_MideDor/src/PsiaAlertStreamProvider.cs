/*
 * Reads an HTTP multipart alert stream of XML event notifications and passes each part to a
 * detection helper. The constructor sets the multipart boundary and creates a streaming client.
 * PrepareStream resolves the motion-detection channel id and builds the helper with the provider's
 * own callbacks for adding detection rectangles and resetting detection. ProcessDataPart feeds the
 * helper, and ReleaseResources frees it.
 */
using System.Collections.Generic;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using MideDor.DevCon.PSIA.Detection;

internal class PsiaAlertStreamProvider : EventStreamBase2
{
    private PSIA_DetectionHelper _detHelper = null;
    private readonly PsiaStreamingClient _hwrFactory;

    public PsiaAlertStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // Parts of the stream are split on this ASCII boundary marker.
        MultipartBoundary.SetBoundary(Encoding.ASCII.GetBytes("boundary"));
        _hwrFactory = new PsiaStreamingClient(conParams);
    }

    protected override string GetStreamPath() => "/PSIA/Custom/Event/notification/alertStream";

    protected override bool PrepareStream()
    {
        // Channel number 0 is treated as 1, so the channel-id lookup never receives 0.
        int chNum = ConParams.ChannelNum == 0 ? 1 : ConParams.ChannelNum;//По умолчанию событие пишется со второго канала для видеодетектора
        var channelText = _hwrFactory.GetMotionDetectionChannelId(chNum);
        // The helper reports back through AddDetRectsData and ResetDetection, so detection results
        // flow into this provider's event stream.
        this._detHelper = new PSIA_DetectionHelper(ConParams, this.AddDetRectsData, this.ResetDetection, channelText);
        this._detHelper.Initialize();
        return base.PrepareStream();
    }

    /// <summary>
    /// The helper is set to null after it is freed, so a second release skips it.
    /// </summary>
    protected override void ReleaseResources()
    {
        if (this._detHelper != null)
        {
            this._detHelper.FreeResources();
            this._detHelper = null;
        }
        base.ReleaseResources();
    }

    protected override void ProcessDataPart(ByteDataChunk dataPart, string dataType, Dictionary<string, string> dataProperties)
    {
        // Each part's bytes are decoded as ASCII XML. This step relies on PrepareStream having
        // created the helper.
        string xmlPart = Encoding.ASCII.GetString(dataPart.Buffer, dataPart.BeginOffset, dataPart.Length);
        _detHelper.ProcessDetectionData(xmlPart);
    }


}
