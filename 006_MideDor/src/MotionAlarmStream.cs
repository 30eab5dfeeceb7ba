/*
 * Reads a device's motion monitor response as a stream of chunks and turns them into motion and
 * no-motion events. OpenStream sets the request path and resets the event state before the base
 * opens the connection. PlaybackLoop reads chunks until cancellation and passes each one to
 * ProcessMessage. CreateRtpParser builds a parser that splits the response stream on a fixed byte
 * pattern and a CR LF border.
 */
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Utils.Network;
using RealTimeVideoSourceBase = ConnectionProviderBase;
using IChunkSource = ParserParameters;
using BorderPattern = PatternParser3;

public class MotionAlarmStream2 : RealTimeVideoSourceBase
{
    /// <summary>
    /// Set by a motion chunk, so that only the first non-motion chunk after motion raises a
    /// no-motion event.
    /// </summary>
    private bool _lostMetadataReported;
    private string _urlPref;
    /// <summary>
    /// A single rectangle at (0,0) with width and height 1, passed with every motion event.
    /// </summary>
    private System.Windows.Rect[] _regions = new[] { new System.Windows.Rect(0, 0, 1, 1) };

    public MotionAlarmStream2(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken ct)
    {
        // The address and the port (80 when the address has none) are the base's HostAddress/Port.
        _urlPref = "/cgi-bin/control.cgi?msubmenu=motion&action=monitor";

        // Cleared so that a reopened stream does not report no-motion before it has seen any
        // motion.
        _lostMetadataReported = false;
        return base.OpenStream(ct);
    }

    protected override string GetMediaPath()
    {
        return _urlPref;
    }

    protected override void PlaybackLoop(CancellationToken ct)
    {
        var reader = frameAssembler.CreateParser<PatternParser2>(frameSource);

        while (!ct.IsCancellationRequested)
        {
            var r = reader.ReadChunk(ct);
            ProcessMessage(r);
        }
    }

    protected override IChunkSource CreateRtpParser()
    {
        byte[] pattern = { 109, 111, 116, 105, 111, 110, 58 };
        byte[] border = { 0x0D, 0x0A };
        return new BorderPattern(streamClient.ResponseStream, pattern, border, default(IncomingBorder));
    }

    private void ProcessMessage(ByteDataChunk b)
    {
        byte motion = b[0];
        // Only the first byte is checked, and any value other than 0x48 counts as no motion.
        if(motion == 0x48)
        {
            _lostMetadataReported = true;
            OnMotionDetected(_regions);
        } 
        else
        {
            if (_lostMetadataReported)
            {
                _lostMetadataReported = false;
                OnNoMotionDetected();
            }
        }
    }
}
