using System.Threading;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Parsing.TransportLevel.Pattern;

/// <summary>
/// Uses the same endpoint as the alarm provider, but passes each part to the detection helper. The
/// helper raises detection start and end through OnDetection and OnDetectionEnd.
/// </summary>
internal class DetectionDataProvider : AlarmProviderBase
{
    private MideDor.DevCon.Acumen.Models.Acumen_Y14D.Detection.Acumen_Y14D_DetectionHelper _yn_mjsparser;


    public DetectionDataProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetRequestPath()
    {
        return "/getalarmmotion";
    }

    protected override bool Connect(CancellationToken token)
    {
        this._yn_mjsparser = new MideDor.DevCon.Acumen.Models.Acumen_Y14D.Detection.Acumen_Y14D_DetectionHelper(conParams, OnDetection, OnDetectionEnd);
        // The helper is initialised before the base connect so it is ready for the first chunk.
        this._yn_mjsparser.Initialize();
        return base.Connect(token);
    }

    protected override void RunLoop(CancellationToken b)
    {
        var br = ServiceLocator.Resolve<ChunkReader3>(_dataStream);
        while (!b.IsCancellationRequested)
        {
            DataChunk<byte> chunk = br.ReadChunk(b);
            var strdata = Encoding.ASCII.GetString(chunk.Buffer, chunk.BeginOffset, chunk.Length);
            this._yn_mjsparser.ProcessDetectionData(strdata);
        }
    }

    protected override TransportPattern CreateFrameParser()
    {
        // Parts are split on "--myboundary", and headers end at the first CRLF CRLF.
        return new MultipartBorderParser(OtherUtils.GetContentTypeList(), Encoding.ASCII.GetBytes("--myboundary"), new byte[] { 0x0d, 0x0a, 0x0d, 0x0a }, default(IncomingBorder));
    }

    protected override void Disconnect()
    {
        // The base is disconnected before the helper is freed, so RunLoop stops receiving data
        // first.
        base.Disconnect();

        if (_yn_mjsparser != null)
        {
            this._yn_mjsparser.FreeResources();
            this._yn_mjsparser = null;
        }
    }
}
