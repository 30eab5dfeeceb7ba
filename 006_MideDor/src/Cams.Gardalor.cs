/*
 * Reads the camera's /getalarmmotion multipart stream, decodes each chunk as ASCII text and hands
 * it to an IO helper that reports input level changes through OnInputSignalLevelChanged. The
 * helper is created in OpenStream before the base stream opens, fed from ProcessChunk, and
 * released in ClearSources.
 */
using System.Collections.Generic;
using System.Threading;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Parsing.TransportLevel.Pattern;
using AlarmProviderBase = HttpStreamProviderBase;

internal class AlarmMotionProvider : AlarmProviderBase
{
    private MideDor.DevCon.Acumen.Models.Acumen_Y14D.IO.Acumen_Y14D_IOHelper _yn_mjsparser;

    public AlarmMotionProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) {
    }

    protected override string GetMediaPath()
    {
        return "/getalarmmotion";
    }

    protected override bool OpenStream(CancellationToken token) {
        // Built before base.OpenStream, so the parser exists when the first chunk reaches
        // ProcessChunk.
        this._yn_mjsparser = new MideDor.DevCon.Acumen.Models.Acumen_Y14D.IO.Acumen_Y14D_IOHelper(OnInputSignalLevelChanged, 1);
        return base.OpenStream(token);
    }

    protected override void ClearSources() {
        base.ClearSources();

        // The null check lets ClearSources run before any OpenStream, or twice, without touching a
        // freed helper.
        if (_yn_mjsparser != null) {
            this._yn_mjsparser.FreeResources();
            this._yn_mjsparser = null;
        }
    }

    protected override void ProcessChunk(ByteDataChunk chunk, string contentType, Dictionary<string, string> headers) {
        var strdata = Encoding.ASCII.GetString(chunk.Buffer, chunk.BeginOffset, chunk.Length);
        this._yn_mjsparser.ProcessAlarmInData(strdata);
    }

    protected override TransportPattern CreateRtpParser() {
        // Sets the part boundary before the base builds its parser, so chunks are split at
        // "--myboundary".
        buffer.Payload = Encoding.ASCII.GetBytes("--myboundary");
        return base.CreateRtpParser();
    }
}
