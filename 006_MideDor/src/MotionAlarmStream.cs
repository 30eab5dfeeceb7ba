using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Utils.Network;

/// <summary>
/// While the camera reports an alarm, the whole frame is published as the motion region, and it is
/// cleared once the alarm ends.
/// </summary>
public class MotionAlarmStream : RealTimeVideoSourceBase
{
    private bool _lostMetadataReported;
    /// <summary>
    /// The rectangle is in normalized 0..1 coordinates, so it covers the full frame.
    /// </summary>
    private System.Windows.Rect[] _regions = new[] { new System.Windows.Rect(0, 0, 1, 1) };

    public MotionAlarmStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool InnerConnect(CancellationToken ct)
    {
        _serverAddress = NetworkAddressHelper.GetAddress(conParams.Address, AddressPart.Ip, conParams.Address);
        // The port defaults to 80 when the address has none. A non-numeric port makes int.Parse
        // throw.
        controlPort = int.Parse(NetworkAddressHelper.GetAddress(conParams.Address, AddressPart.Port, "80"));
        _urlPref = "/cgi-bin/control.cgi?msubmenu=motion&action=monitor";
        _targetUrl = string.Format("http://{0}:{1}{2}", _serverAddress, controlPort, _urlPref);

        // Resetting the flag means a new connection sends no empty regions until an alarm has been
        // seen.
        _lostMetadataReported = false;
        return base.InnerConnect(ct);
    }

    protected override void InnerRead(CancellationToken ct)
    {
        var reader = ChunkReaderFactory.CreateStream<ChunkReader2>(_stream);

        while (!ct.IsCancellationRequested)
        {
            var r = reader.ReadNextMessage(ct);
            ProcessMessage(r);
        }
    }

    protected override IChunkSource CreateDisconnectionController()
    {
        byte[] pattern = { 109, 111, 116, 105, 111, 110, 58 };
        byte[] border = { 0x0D, 0x0A };
        return new BorderPattern(GlobalEventLog, pattern, border, default(IncomingBorder));
    }

    private void ProcessMessage(ByteDataChunk b)
    {
        byte motion = b[0];
        // During an alarm the regions are uploaded on every message. The empty upload happens only
        // once, on the change back.
        if(motion == 0x48)
        {
            _lostMetadataReported = true;
            UploadCurrentRegions(_regions);
        } 
        else
        {
            if (_lostMetadataReported)
            {
                _lostMetadataReported = false;
                UploadEmptyRegions();
            }
        }
    }
}
