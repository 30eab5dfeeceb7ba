/*
 * Turns an HTTP byte stream into JPEG frames and converts camera motion blocks into rectangles
 * scaled to the frame. HttpMjpegStreamProvider3 supplies a parser that splits the response stream
 * at start and end marker byte pairs. Its playback loop feeds each chunk to a frame assembler,
 * which reports finished frames through PushFrame. MotionRegionConverter divides block coordinates
 * by the frame size, passes the rectangles to one callback and reports the end of detection once
 * through another.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Gardalor.RealTimeFrameProviding;
using Basic.Data;


public abstract class HttpMjpegStreamProvider3 : HttpStreamSourceBase
{

    /// <summary>
    /// A new assembler is created on each PlaybackLoop call, while the readonly codec context is
    /// shared by every chunk submitted.
    /// </summary>
    FrameAssembler3 _frameAssembler;
    readonly IFrameContext _frameContext = new PlainVideoCodec();

    public HttpMjpegStreamProvider3(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }



    protected override void PlaybackLoop(System.Threading.CancellationToken token)
    {
        _frameAssembler = new FrameAssembler3(memoryManager);
        _frameAssembler.FrameReceived += PushFrame;
        var onvif = frameAssembler.CreateParser<PatternParser2>(frameSource);
        // The read loop ends at the stop.
        while (!token.IsCancellationRequested)
        {
            var ret = onvif.ReadChunk(token);
            ParseDataNOP(ret);
        }
    }

    protected override ChunkParser CreateRtpParser()
    {
        // https://en.wikipedia.org/wiki/JPEG_File_Interchange_Format#File_format_structure
        byte[] startMark = new byte[] { 255, 216 };
        byte[] endMark = new byte[] { 255, 217 };
        // Frames are cut where the start pair and the end pair appear in the response stream.
        return new BorderPatternMatcher(responseStream, startMark, endMark, Basic.Parsing.TransportLevel.Pattern.IncomingBorder.Both);
    }

    private void ParseDataNOP(ByteDataChunk byte_data_chunk)
    {
        _frameAssembler.Submit(byte_data_chunk, true, _frameContext);
    }
}








public class MotionRegionConverter
{

    double _width;
    double _height;
    bool _isDetecting;

    Action<Rect[]> _onDetectRectsChange;
    Action _onDetectionStop;

    /// <summary>
    /// Divides by the frame width, so 160 in a 640-wide frame becomes 0.25; with width 0 every
    /// coordinate becomes 1.
    /// </summary>
    double ScaleX(double scaled)
    {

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
            if ((rectCoord.Kind == 1) && (rectCoord.Subtype == 1))// показание прямоугольника - и добавим его
            {
                // Size is the difference of scaled edges: X 160 and Width 320 at width 640 give
                // left 0.25 and width 0.75 - 0.25 = 0.5.
                rectangles.Add(new Rect(ScaleX(rectCoord.X), 
                                        ScaleY(rectCoord.Y),
                                        ScaleX(rectCoord.X + rectCoord.Width) - ScaleX(rectCoord.X),
                                        ScaleY(rectCoord.Y + rectCoord.Height) - ScaleY(rectCoord.Y)
                                       ));
            }
        }
        // An empty result calls the stop callback only on the first empty update after rectangles
        // were reported; later empty updates stay silent.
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
