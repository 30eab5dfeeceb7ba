/*
 * Follows a camera's motion event stream and hands each event chunk to a detection helper.
 * StartStream builds the helper, with the motion-start and motion-end callbacks, before the base
 * stream starts. ProcessStream reads chunks framed by the pattern from CreateFrameParser, decodes
 * them as ASCII and forwards them. ReleaseResources frees the helper.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Parsing.TransportLevel.Pattern;

class MotionEventStreamReader : EventStreamBase
{
    private MideDor.MimeNo.EverFocus.Models.EverFocus_EAN2350.Detection.EverFocus_EAN2350_DetectionHelper _detectionHelper;

    public MotionEventStreamReader(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetEventRequestPath()
    {
        return "/cgi-bin/admin/eventdata.cgi?action=monitor&group=Motion";
    }

    protected override bool StartStream()
    {
        _detectionHelper = new MideDor.MimeNo.EverFocus.Models.EverFocus_EAN2350.Detection.EverFocus_EAN2350_DetectionHelper(conParams, OnMotionDetected, OnMotionEnded);

        // The helper must exist before ProcessStream runs, since every chunk is passed to it.
        _detectionHelper.Initialize();

        return base.StartStream();
    }

    protected override void ProcessStream()
    {
        var boundedData = ParserFactory.Create<ByteChunkReader>(FrameParser);

        // The loop has no exit condition, so reading stops only when a call inside it throws.
        while (true)
        {
            var data = boundedData.ReadChunk();

            string dataStr = System.Text.Encoding.ASCII.GetString(data.Buffer, data.BeginOffset, data.Length);

            _detectionHelper.ProcessDetectionData(dataStr);
        }
    }

    protected override FrameParserBase CreateFrameParser()
    {
        return new IncomingPattern(
            TransportFactory.CreateDefault(),
            System.Text.Encoding.ASCII.GetBytes("Content-Type:"),
            System.Text.Encoding.ASCII.GetBytes("-eventboundary"),
            default(IncomingBorder));
    }

    protected override void ReleaseResources()
    {
        base.ReleaseResources();

        // The null check lets release run even if StartStream never created the helper, and
        // clearing the field makes a second release do nothing.
        if (_detectionHelper != null)
        {
            _detectionHelper.FreeResources();
            _detectionHelper = null;
        }
    }
}
