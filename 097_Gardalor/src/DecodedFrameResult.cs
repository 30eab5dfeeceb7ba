/*
 * Pairs a decoded-frame status with its frame; DecodedFrameReader sets a frame only for status OK
 * and null for every other status, including Queued.
 */
using QuabeTec.DecodingServer.Common.Serializing;
using Gardalor.DecodingSystem;

struct DecodedFrameResult
{
    private readonly DecodedFrameStatus _status;
    private readonly DecodedFrame _frame;


    public DecodedFrameStatus Status
    {
        get { return _status; }
    }

    public DecodedFrame Frame
    {
        get { return _frame; }
    }


    public DecodedFrameResult(DecodedFrameStatus status, DecodedFrame frame)
    {
        _status = status;
        _frame = frame;
    }
}
