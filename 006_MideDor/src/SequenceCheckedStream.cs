/*
 * Video stream that checks packet sequence numbers. PlaybackLoop resets the error count, runs the
 * base playback, and then gives frameSource to a SingleParser whose handler is
 * HandleSequencedChunk. For VideoFrameHeader2 packets the handler compares the sequence number
 * with the previous one and logs through a rate-limited logger when the step is not exactly 1.
 * Every chunk is passed on with PushChunk.
 */
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Parsing.TransportLevel.Custom;

class SequenceCheckedStream : DLinkFrameProviderBase
{
    private readonly RateLimitedLogger errorLogger = new RateLimitedLogger(1800000, false);

    // Последний встреченный идентификатор пакета
    private uint? lastPacketId = null;
    private int sequenceErrorsCount = 0;

    public SequenceCheckedStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) 
    {
    }

    protected override void PlaybackLoop(CancellationToken b)
    {
        sequenceErrorsCount = 0;
        base.PlaybackLoop(b);

        var r = new SingleParser();
        ((IParser)r).InitializeParameters(frameSource);
        r.PacketHandler = r.PacketHandler + new PacketHandler(HandleSequencedChunk);
        r.ProcessPackets<VideoFrameHeader2>(b);
    }

    protected void HandleSequencedChunk(CustomHeaderBase b, ByteDataChunk c)
    {
        VideoFrameHeader2 header = b as VideoFrameHeader2;
        if (header != null)
        {
            if (lastPacketId != null)
            {
                uint id = header.SequenceNumber;
                // The subtraction is unsigned: a previous 5 and a new 7 give 2 and count as a
                // break, while a step from uint.MaxValue to 0 wraps to 1 in the default unchecked
                // context and passes.
                uint? det = id - lastPacketId;
                // At most 10 breaks are logged per playback.
                if ((det ?? 0) != 1 && sequenceErrorsCount < 10)
                {
                    sequenceErrorsCount++;
                    errorLogger.ThrottledInfo("SeqErrorsCount",
                        string.Format("Нарушение последовательности пакетов. Был пакет с индексом {0}, стал с индексом {1}", lastPacketId.Value, header.SequenceNumber), false);
                }
            }
            lastPacketId = header.SequenceNumber;
        }
        PushChunk(c);
    }

    protected override TransportPattern CreateRtpParser()
    {
        return new CustomStreamParser(_videoRequestHttpHeader.ResponseStream, null);
    }
}
