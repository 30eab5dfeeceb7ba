/*
 * HTTP event stream that watches a camera's monitor output for terminal input and motion-detection
 * data. OpenStream reads the terminal count, builds the I/O and detection helpers and initializes
 * detection before the base class opens the stream, so both helpers exist when chunks arrive.
 * ProcessChunk decodes each chunk as UTF-8 and hands it to one or both helpers, depending on the
 * enabled options and the keywords it contains. ClearSources frees the helpers before the base
 * releases its own resources.
 */
using System.Collections.Generic;
using System.Text;

using Gardalor.RealTimeFrameProviding;

using Basic.Data;

using MideDor.DevCon.Panasonic.Models.IO;
using MideDor.DevCon.Panasonic.Models.Panasonic_S_series.Detection;

/// <summary>
///     Стрим заточенный под работу с устройствами ввода-вывода и датчиками детекции движения
///     камер Panasonic серии S и G2 на текущий момент.
/// </summary>
internal class PanasonicIProEventStream : HttpStreamProviderBase
{
    private Panasonic_S_Series_DetectionHelper _detectionHelper;

    private PanasonicIPro_IOHelper _ioHelper;

    #region Constructors and Destructors

    public PanasonicIProEventStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    #endregion

    #region Methods

    protected override bool OpenStream(System.Threading.CancellationToken cancelToken)
    {
        var terminalCountReader = new TerminalCountReader(this.ConParams);
        // Makes a separate HTTP request; the reader falls back to its default count when the
        // camera gives no usable value.
        int terminalCount = terminalCountReader.GetTerminalCount();
        this._ioHelper = new PanasonicIPro_IOHelper(this.OnInputSignalLevelChanged, terminalCount);

        this._detectionHelper = new Panasonic_S_Series_DetectionHelper(
            conParams, this.OnMotionDetected, this.OnNoMotionDetected);
        this._detectionHelper.Initialize();

        return base.OpenStream(cancelToken);
    }

    protected override string GetMediaPath()
    {
        return "/cgi-bin/get_io2?mode=monitor&format=1";
    }

    protected override void ProcessChunk(ByteDataChunk byteDataChunk, string mimeType, Dictionary<string, string> headers)
    {
        // Only the chunk's used range, Length bytes from BeginOffset, is decoded.
        string responseString = Encoding.UTF8.GetString(
            byteDataChunk.Buffer, byteDataChunk.BeginOffset, byteDataChunk.Length);

        // Обработка данных ввода-вывода.
        if (this.conParams.IsIOProcessingOn && !string.IsNullOrEmpty(responseString)
            && responseString.Contains("terminal"))
        {
            // A chunk holding both keywords is passed to both helpers when both options are on.
            this._ioHelper.ProcessAlarmInData(responseString);
        }

        // Обработка данных детекции движения.
        if (this.conParams.IsCamMDEnabled && !string.IsNullOrEmpty(responseString)
            && responseString.Contains("motiondetect"))
        {
            this._detectionHelper.ProcessDetectionData(responseString);
        }
    }

    protected override void ClearSources()
    {
        // Relies on OpenStream having created both helpers.
        this._ioHelper.FreeResources();
        this._detectionHelper.FreeResources();
        base.ClearSources();
    }

    #endregion
}
