/*
 * Primes the MPEG-4 decoder with two fixed byte sequences before the inherited reader starts, so
 * the decoder sees them ahead of any camera data.
 */
using Gardalor.RealTimeFrameProviding;

public class AcvsMpeg4Camera : TrendnetIpcamMPEG4
{
    public AcvsMpeg4Camera(ConnectionParameters conParams,
                            SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override void StartReceiving()
    {
        //Делается записью первого пакета заголовка в буффер.
        byte[] headerBytes = new byte[] { 0x00, 0x00, 0x01, 0xB0, 0x01 };
        Decoder.GetFrame(headerBytes, 0, headerBytes.Length, StreamId, ref FrameIndex);

        byte[] payLoadType = new byte[] { 0x00, 0x00, 0x01, 0xB5, 0x89, 0x13 };
        Decoder.GetFrame(payLoadType, 0, payLoadType.Length, StreamId, ref FrameIndex);

        // Called last, so both sequences are already in the decoder when stream chunks begin
        // arriving.
        base.StartReceiving();
    }
}
