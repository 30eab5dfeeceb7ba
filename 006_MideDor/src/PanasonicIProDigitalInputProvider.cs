/*
 * Turns a camera's HTTP IO monitor stream into input level change events. On open, the provider
 * reads the terminal count and builds an IO helper with that count and the base class's change
 * callback. Only then does it let the base open the stream at the monitor path. Each received
 * chunk is decoded as UTF-8 and handed to the helper when it mentions a terminal. Clearing sources
 * frees and drops the helper.
 */
using System.Collections.Generic;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using MideDor.DevCon.Panasonic.Models.IO;

public class PanasonicIProDigitalInputProvider : HttpStreamProviderBase
{
    private const int PollingInterval = 3; // in seconds

    /// <summary>
    /// Created in OpenStream and released in ClearSources, so it exists only while a stream is
    /// open.
    /// </summary>
    PanasonicIPro_IOHelper _panasonicIProIOHelper;

    public PanasonicIProDigitalInputProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetMediaPath()
    {
        return "/cgi-bin/get_io?mode=monitor";
    }

    protected override bool OpenStream(CancellationToken ct)
    {
        // Get the number of sensors
        var terminalCountReader = new TerminalCountReader(this.ConParams);
        var inCount = terminalCountReader.GetTerminalCount();

        // The helper is built before the base opens the stream, so chunks arriving after that have
        // a parser to reach.
        this._panasonicIProIOHelper = new PanasonicIPro_IOHelper(this.OnInputSignalLevelChanged, inCount);

        return base.OpenStream(ct);
    }

    protected override void ClearSources()
    {
        if (this._panasonicIProIOHelper != null)
        {
            this._panasonicIProIOHelper.FreeResources();
            // Set to null so that a second ClearSources call does not free the helper again.
            this._panasonicIProIOHelper = null;
        }
        base.ClearSources();
    }

    protected override void ProcessChunk(ByteDataChunk receivedChunk, string contentType, Dictionary<string, string> headerItems)
    {
        string receivedData = System.Text.Encoding.UTF8.GetString(receivedChunk.Buffer, receivedChunk.BeginOffset, receivedChunk.Length);

        if (string.IsNullOrEmpty(receivedData))
        {
            return;
        }
        
        // Chunks that do not contain "terminal" carry no input state and are dropped.
        if (receivedData.Contains("terminal"))
        {
            this._panasonicIProIOHelper.ProcessAlarmInData(receivedData);
        }
    }
}
