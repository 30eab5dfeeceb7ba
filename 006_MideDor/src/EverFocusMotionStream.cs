using System;
using System.Text;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Parsing.TransportLevel.Pattern;
using MideDor.DevCon.EverFocus.Models.EverFocus_EAN2350.Detection;

/// <summary>
/// Reads the camera's multipart motion event stream and passes each part's text to the detection
/// helper.
/// </summary>
internal class EverFocusMotionStream : AlarmProviderBase
{
    private EverFocus_EAN2350_DetectionHelper _detectionHelper;

    public EverFocusMotionStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override string GetRequestPath()
    {
        return "/cgi-bin/admin/eventdata.cgi?action=monitor&group=Motion";
    }

    protected override bool StartDetection(CancellationToken token)
    {
        // The helper must exist before the base starts, because the read loop uses it at once.
        _detectionHelper = new EverFocus_EAN2350_DetectionHelper(conParams, new Action<System.Windows.Rect[]>(base.OnMotionDetected), new Action(base.OnMotionEnded));
        _detectionHelper.Initialize();
        return base.StartDetection(token);
    }

    protected override void ReadDetectionLoop(CancellationToken token)
    {
        ChunkReader3 reader = ServiceLocator.Resolve<ChunkReader3>(_transportParser);
        while (!token.IsCancellationRequested)
        {
            ByteDataChunk chunk = reader.ReadChunk(token);
            // Each chunk is decoded as ASCII, so only ASCII event text survives intact.
            string data = Encoding.ASCII.GetString(chunk.Buffer, chunk.BeginOffset, chunk.Length);
            _detectionHelper.ProcessDetectionData(data);
        }
    }

    protected override TransportPattern CreateParsingPattern()
    {
        // Parts start at "Content-Type:" and are split on "-eventboundary".
        return new MultipartBorderParser(_streamSource.CreateReader(), Encoding.ASCII.GetBytes("Content-Type:"), Encoding.ASCII.GetBytes("-eventboundary"), default(IncomingBorder));
    }

    protected override void ReleaseDetection()
    {
        // The base is released first so the loop stops before the helper is freed and nulled.
        base.ReleaseDetection();
        if (_detectionHelper != null)
        {
            _detectionHelper.FreeResources();
            _detectionHelper = null;
        }
    }
}
