/*
 * Substream that always reports a successful connection but never yields frames: its receive loop
 * only sleeps in 100 ms steps, and it has nothing to shut down.
 */
using System.Threading;

using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Подпоток push-канала без реального подключения.
/// </summary>
public class PushFakeSubStream : SubStream
{
    public PushFakeSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool Connect()
    {
        return true;
    }

    protected override void ShutdownStream()
    {
    }

    protected override void ReceiveFrames()
    {
        while (true)
        {
            Thread.Sleep(100);
        }
    }

    protected override string GetFakeStreamName()
    {
        return "PushFakeSubStream has no real connection.";
    }
}
