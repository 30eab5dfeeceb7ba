/*
 * Subclasses VideoFrameSource and overrides its two creation methods. Each builds a reader on the
 * base MemoryManager, a TCPClient as the H264FrameBuilder and a SurveonUserDataReader as the
 * Mpeg4FrameParser. Both readers' OnFrame is set to the same motion-detection helper method.
 */
using MideDor.DevCon.Surveon.Detection;

internal class SurveonMotionStreamFactory : VideoFrameSource
{
    private readonly SurveonMotionDetectionHelper _motionDetectionHelper;

    public SurveonMotionStreamFactory(Gardalor.IBytesMemoryManager fMemoryManager, SurveonMotionDetectionHelper mdHelper)
        : base(fMemoryManager)
    {
        _motionDetectionHelper = mdHelper;
    }

    override protected H264FrameBuilder CreateH264Decoder(bool VideoEvents)
    {
        TCPClient tcpclient = new TCPClient(MemoryManager)
        {
            OnFrame = _motionDetectionHelper.ProcessDetectionData,
        };
        return tcpclient;
    }

    override protected Mpeg4FrameParser CreateChunkDecoder()
    {
        var rtspclient = new SurveonUserDataReader(MemoryManager)
        {
            OnFrame = _motionDetectionHelper.ProcessDetectionData
        };
        return rtspclient;
    }
}
