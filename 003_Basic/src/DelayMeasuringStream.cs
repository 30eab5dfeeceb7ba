/*
 * Wraps another stream and forwards every member to it, timing only Read. Each Read's elapsed
 * Environment.TickCount milliseconds are added to a SampleStatistics instance created in the
 * constructor. When that instance raises StatisticsUpdated, the handler writes its maximum, mean,
 * minimum, mean absolute deviation, above-threshold count, per-second rate, sample count and
 * window length to the debug log.
 */
using System;
using System.IO;

internal class DelayMeasuringStream : Stream
{
    private readonly SampleStatistics stats;
    private readonly Stream stream;

    public DelayMeasuringStream(Stream src)
    {
        stats = new SampleStatistics(5000);
        stream = src;

        // The handler reads the owned stats field directly, so each update logs whatever values
        // that object holds at the moment it raises the event.
        stats.StatisticsUpdated += new EventHandler(Stats_AttainStat);
    }

    public override void Flush()
    {
        stream.Flush();
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        return stream.Seek(offset, origin);
    }

    public override void SetLength(long value)
    {
        stream.SetLength(value);
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        var before = Environment.TickCount;
        // The sample is recorded in finally, so a Read that throws is still timed before the
        // exception propagates.
        try
        {
            return stream.Read(buffer, offset, count);
        }
        finally
        {
            stats.AddSample(Math.Abs(Environment.TickCount - before));
        }
    }

    /// <summary>
    /// Write, Flush, Seek and SetLength pass straight through and add no samples.
    /// </summary>
    public override void Write(byte[] buffer, int offset, int count)
    {
        stream.Write(buffer, offset, count);
    }

    public override bool CanRead
    {
        get { return stream.CanRead; }
    }

    public override bool CanSeek
    {
        get { return stream.CanSeek; }
    }

    public override bool CanWrite
    {
        get { return stream.CanWrite; }
    }

    public override long Length
    {
        get { return stream.Length; }
    }

    public override long Position
    {
        get { return stream.Position; }
        set { stream.Position = value; }
    }

    private void Stats_AttainStat(object sender, EventArgs e)
    {
        LogFacade.LogDebugMessage(string.Format("Statistic: MaxDelay = {0} ms,\tAverageDelay = {1} ms,\tMinDelay = {2},\tAverageDeviation = {3} ms,\tSpikesCount = {4},\tSpikesPerSecond = {5},\tSize = {6} elements,\tGathering time = {7} ms",
                                        stats.Maximum, stats.Mean, stats.Minimum, stats.MeanAbsDeviation, stats.AboveThresholdCount, stats.PerSecondRate, stats.SampleCount, stats.WindowMs));
    }
}
