using System.Threading;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Parsing.TransportLevel.Pattern;

/// <summary>
/// Reads the multipart alarm stream and passes each part's text to the IO helper. The helper
/// reports alarm inputs through OnAlarmInput.
/// </summary>
internal class AlarmMotionProvider : AlarmProviderBase
{
    private MideDor.DevCon.Acumen.Models.Acumen_Y14D.IO.Acumen_Y14D_IOHelper _yn_mjsparser;

    public AlarmMotionProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) {
    }

    protected override string GetRequestPath()
    {
        return "/getalarmmotion";
    }

    protected override bool Connect(CancellationToken token) {
        // The helper is created before the base connect, so it exists before RunLoop can feed it
        // data.
        this._yn_mjsparser = new MideDor.DevCon.Acumen.Models.Acumen_Y14D.IO.Acumen_Y14D_IOHelper(OnAlarmInput, 1);
        return base.Connect(token);
    }

    protected override void Disconnect() {
        // The base connection is closed first, so no more data reaches the helper before it is
        // freed.
        base.Disconnect();

        if (_yn_mjsparser != null) {
            this._yn_mjsparser.FreeResources();
            this._yn_mjsparser = null;
        }
    }

    protected override void RunLoop(CancellationToken b) {
        var br = ServiceLocator.Resolve<ChunkReader3>(_dataStream);
        while (!b.IsCancellationRequested) {
            DataChunk<byte> chunk = br.ReadChunk(b);
            var strdata = Encoding.ASCII.GetString(chunk.Buffer, chunk.BeginOffset, chunk.Length);
            this._yn_mjsparser.ProcessAlarmInData(strdata);
        }
    }

    protected override TransportPattern CreateFrameParser() {
        // Parts are separated by "--myboundary", and part headers end at a blank line (CRLF CRLF).
        return new MultipartBorderParser(OtherUtils.GetContentTypeList(), Encoding.ASCII.GetBytes("--myboundary"), new byte[] { 0x0d, 0x0a, 0x0d, 0x0a }, default(IncomingBorder));
    }
}
