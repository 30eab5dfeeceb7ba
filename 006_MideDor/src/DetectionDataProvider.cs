/*
 * Reads the same /getalarmmotion multipart stream as the alarm provider, but passes each
 * ASCII-decoded chunk to a detection helper that reports through OnMotionDetected and
 * OnNoMotionDetected. OpenStream builds and initializes the helper before opening the base stream,
 * ProcessChunk feeds it, and ClearSources frees it.
 */
using System.Collections.Generic;
using System.Threading;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Parsing.TransportLevel.Pattern;
using AlarmProviderBase = HttpStreamProviderBase;

internal class DetectionDataProvider : AlarmProviderBase
{
    private MideDor.DevCon.Acumen.Models.Acumen_Y14D.Detection.Acumen_Y14D_DetectionHelper _yn_mjsparser;


    public DetectionDataProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetMediaPath()
    {
        return "/getalarmmotion";
    }

    protected override bool OpenStream(CancellationToken token)
    {
        this._yn_mjsparser = new MideDor.DevCon.Acumen.Models.Acumen_Y14D.Detection.Acumen_Y14D_DetectionHelper(conParams, OnMotionDetected, OnNoMotionDetected);
        // Initialize runs before the stream opens, so the helper is ready for the first chunk.
        this._yn_mjsparser.Initialize();
        return base.OpenStream(token);
    }

    protected override void ProcessChunk(ByteDataChunk chunk, string contentType, Dictionary<string, string> headers)
    {
        var strdata = Encoding.ASCII.GetString(chunk.Buffer, chunk.BeginOffset, chunk.Length);
        this._yn_mjsparser.ProcessDetectionData(strdata);
    }

    protected override TransportPattern CreateRtpParser()
    {
        // The boundary must be set before base.CreateRtpParser builds the parser that splits
        // parts.
        buffer.Payload = Encoding.ASCII.GetBytes("--myboundary");
        return base.CreateRtpParser();
    }

    protected override void ClearSources()
    {
        base.ClearSources();

        // Guarded, so clearing before OpenStream or clearing twice does nothing.
        if (_yn_mjsparser != null)
        {
            this._yn_mjsparser.FreeResources();
            this._yn_mjsparser = null;
        }
    }
}
