using System;
using System.Collections.Generic;
using System.Windows;

using Gardalor.RealTimeFrameProviding;
using Basic.Data;


/// <summary>
/// Cuts JPEG frames out of the camera stream and hands each finished frame to FrameGeneration.
/// </summary>
public abstract class MjpegStreamProvider3 : BaseFrameProvider
{

    FrameAssembler3 _frameAssembler;
    readonly IFrameContext _frameContext = new PlainVideoCodec();

    public MjpegStreamProvider3(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }



    protected override void ReadFrames()
    {
        _frameAssembler = new FrameAssembler3(ReferencedBytes);
        _frameAssembler.FrameReceived += FrameGeneration;
        var onvif = ServiceLocator.CreateBorderReader<IChunkSource>(_streamSource);
        // The read loop has no exit; it stops only when reading throws.
        while (true)
        {
            var ret = onvif.ReadChunk();
            ParseDataNOP(ret);
        }
    }

    protected override ChunkParser CreateJpegPattern()
    {
        // https://en.wikipedia.org/wiki/JPEG_File_Interchange_Format#File_format_structure
        byte[] startMark = new byte[] { 255, 216 };
        // JPEG start-of-image (FF D8) and end-of-image (FF D9) markers mark where each frame
        // begins and ends.
        byte[] endMark = new byte[] { 255, 217 };
        return new BorderPatternMatcher(_inputSource, startMark, endMark, Basic.Parsing.TransportLevel.Pattern.IncomingBorder.MultiPattern);
    }

    private void ParseDataNOP(ByteDataChunk byte_data_chunk)
    {
        _frameAssembler.Submit(byte_data_chunk, true, _frameContext);
    }
}








/// <summary>
/// Converts motion blocks into rectangles given as fractions of the frame size.
/// </summary>
public class MotionRegionConverter
{

    double _width;
    double _height;
    bool _isDetecting;

    Action<Rect[]> _onDetectRectsChange;
    Action _onDetectionStop;

    double ScaleX(double scaled)
    {

        // When the size is zero, every coordinate maps to 1.
        if (_width != 0D)
        {
            return scaled / _width;
        }
        return 1;
            
    }

    double ScaleY(int scaled)
    {

        if (_height != 0D)
        {
            return scaled / _height;
        }
        return 1;
    }

    public MotionRegionConverter (Action<Rect[]> onDetectRectsChange, Action onDetectionStop, double w, double h)
    {
        _onDetectRectsChange = onDetectRectsChange;
        _onDetectionStop = onDetectionStop;

        _width = w;
        _height = h;
        _isDetecting = false;
    }

    public void UpdateRegions(MotionBlock[] rectCoords)
    {
        List<Rect> rectangles = new List<Rect>();

        foreach (var rectCoord in rectCoords)
        {
            // With width 640, a block at X 160 and Width 320 becomes x 0.25 and width 0.5.
            if ((rectCoord.Kind == 1) && (rectCoord.Mode == 1))// показание прямоугольника - и добавим его
            {
                rectangles.Add(new Rect(ScaleX(rectCoord.X), 
                                        ScaleY(rectCoord.Y),
                                        ScaleX(rectCoord.X + rectCoord.Width) - ScaleX(rectCoord.X),
                                        ScaleY(rectCoord.Y + rectCoord.Height) - ScaleY(rectCoord.Y)
                                       ));
            }
        }
        // Rectangles are reported on every update that has any; the stop callback fires only once,
        // when detection turns off.
        if (rectangles.Count > 0)
        {
            _isDetecting = true;
            Rect[] res = new Rect[rectangles.Count];
            rectangles.CopyTo(res);
            _onDetectRectsChange(res);
        }
        else
        {
            if (_isDetecting)
            {
                _isDetecting = false;
                _onDetectionStop();
            }
        }
        
    }

}
