/*
 * Reads JPEG images from the opened HTTP response stream by cutting out the bytes between the JPEG
 * start marker FF D8 and end marker FF D9. Each image is reported as a RawMJPEGFrame. RunLoop
 * keeps going until the parser returns null, which it turns into a SubStreamException; the loop
 * has no other exit.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;
using Basic.Device.CameraService.StatusChangeHandling;
using MideDor.DevCon.Toshiba.Basic.Parser;
using Basic.Utils.Network;
using Gardalor.IpDevices.MediaStreaming;

public abstract class MjpegStreamBase : FrameStreamBase
{
    public MjpegStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override void RunLoop()
    {        
        byte[] incomingBeginningDataSequense = new byte[2] { 0xFF, 0xD8 };
        byte[] incomingEndingDataSequence = new byte[2] { 0xFF, 0xD9 };
        var parser = new MjpegFrameParser(OpenedResponseStream, incomingBeginningDataSequense, incomingEndingDataSequence, IncomingBorder.Both);
        while (true)
        {
            byte[] frameBytes = parser.ParseNext();
            if (frameBytes == null)
            {
                throw new SubStreamException("Парсер возвратил пустой массив.");
            }

            HandleByteInput(frameBytes);
        }
    }

    private void HandleByteInput(byte[] input)
    {
        if (input == null || input.Length == 0)
        {
            return;
        }
        // Only buffers that begin with the start marker are reported, and anything else is dropped
        // without an error.
        if (input[0] == 0xff && input[1] == 0xd8)
        {
            RawMJPEGFrame f = new RawMJPEGFrame();
            AudioFrameSink.DescribeStream(f);
            f.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom(input);
            this.ReportFrameRetrieved(f);
        }
    }
   
}
