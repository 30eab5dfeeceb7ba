using System.Collections.Generic;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using MideDor.DevCon.Panasonic.Models.IO;

public class PanasonicIProDigitalInputProvider : EventStreamBase
{
    private const int PollingInterval = 3; // in seconds

    PanasonicIPro_IOHelper _panasonicIProIOHelper;

    public PanasonicIProDigitalInputProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetPollingUri()
    {
        return "/cgi-bin/get_io?mode=monitor";
    }

    /// <summary>
    /// Terminal count is read before the base loop starts so the helper exists before any data
    /// arrives.
    /// </summary>
    protected override bool ReceivingFramesCore(CancellationToken ct)
    {
        // Get the number of sensors
        var terminalCountReader = new TerminalCountReader(this.ConParams);
        var inCount = terminalCountReader.GetTerminalCount();

        this._panasonicIProIOHelper = new PanasonicIPro_IOHelper(this.ProcessAlarmSignal, inCount);

        return base.ReceivingFramesCore(ct);
    }

    protected override void StopProviding()
    {
        // The null check lets stop run safely when receiving never started or stop is called
        // twice.
        if (this._panasonicIProIOHelper != null)
        {
            this._panasonicIProIOHelper.FreeResources();
            this._panasonicIProIOHelper = null;
        }
        base.StopProviding();
    }

    protected override void DoPrecessData(ByteDataChunk receivedChunk, string contentType, Dictionary<string, string> headerItems)
    {
        string receivedData = System.Text.Encoding.UTF8.GetString(receivedChunk.Buffer, receivedChunk.BeginOffset, receivedChunk.Length);

        if (string.IsNullOrEmpty(receivedData))
        {
            return;
        }
        
        // Chunks without terminal lines are skipped so only I/O monitor responses reach the
        // helper.
        if (receivedData.Contains("terminal"))
        {
            this._panasonicIProIOHelper.ProcessAlarmInData(receivedData);
        }
    }
}
