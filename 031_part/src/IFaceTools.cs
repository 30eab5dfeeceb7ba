/*
 * Adapters between the face SDK's callback-driven processor and the plugin's queues.
 * FrameCaptureDevice feeds the processor frames from its frameQueue, each a CapturedFrame whose
 * pixels are pinned and whose name carries its timestamp. FaceEnrollmentFeedback receives stream
 * callbacks: processingImage records image size and timestamp, eyesFound turns the eye pair into a
 * normalized face box, and success enqueues a TrackedFace. FirCaptureFeedback only keeps the
 * template of one successful enrollment.
 */
using Cognitec.FRsdk;
using Cognitec.FRsdk.Enrollment;
using CommonTools.DataQueue;
using FaceRecognition;
using FaceRecognition.Common;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;

public class FaceEnrollmentFeedback : Feedback
{
    public FIR Template;
    public DateTime Timestamp;
    public Rect FacePosition;
    /// <summary>
    /// Size of the image being processed, set by processingImage and used by eyesFound to clamp and
    /// normalize the box.
    /// </summary>
    private double _imageWeigt;
    private double _imageHeigt;
    private readonly DataQueue<TrackedFace> _queue;
    public FaceEnrollmentFeedback(DataQueue<TrackedFace> queue) {
        _queue = queue;
    }
    public void start()
    {
    }

    public void processingImage(Cognitec.FRsdk.Image img)
    {
        if (img == null) return;
        _imageWeigt = (int)img.width();
        _imageHeigt = (int)img.height();
        // A CapturedFrame's name() is Timestamp.ToBinary() in decimal, so this restores that
        // frame's timestamp.
        Timestamp = DateTime.FromBinary(long.Parse(img.name()));
    }

    public void eyesFound(Cognitec.FRsdk.Eyes.Location eyes)
    {
        double x = eyes.first.x - eyes.second.x;
        double y = eyes.first.y - eyes.second.y;
        // The box reaches 1.46 eye distances past each eye: on a 640x480 image with eyes (200,210)
        // and (300,200), distance ≈100.5 and d ≈146.7, giving xWin 53, xWax 446 and width 394.
        double d = Math.Sqrt(x * x + y * y) * 1.46;
        double xWin = (int)(eyes.first.x - d);
        if (xWin < 0) xWin = 0;
        double xWax = (int)(eyes.second.x + d);
        if (xWax >= _imageWeigt) xWax = _imageWeigt - 1;
        double width =  xWax - xWin + 1;


            // The box is square about the lower eye: offset 197 and y1 210 give yWin 13, yWax 407
            // and height 395, each edge clamped into the image.
            double offset = width / 2;
        double y1 = Math.Max(eyes.first.y, eyes.second.y);
        double yWin = (int)(y1 - offset);
        if (yWin < 0) yWin = 0;

        double yWax = (int)(y1 + offset);
        if (yWax >= _imageHeigt) yWax = _imageHeigt - 1;
        double height = yWax - yWin + 1;
        if (height >= 0 && width >= 0)
        {
            // Fractions of image size, here ≈ (0.083, 0.027, 0.616, 0.823).
            FacePosition = new Rect(xWin / _imageWeigt, yWin / _imageHeigt, width / _imageWeigt, height / _imageHeigt);
        } else {
            FacePosition = Rect.Empty;
        }
    }

    public void eyesNotFound()
    {
    }

    public void success(FIR src)
    {
        // FacePosition is only written by eyesFound and is kept between images.
        if (FacePosition.IsEmpty) return;
        TrackedFace faceInfo = new TrackedFace(new FaceTemplateIndex(src), FacePosition, Timestamp);
        _queue.Enqueue(faceInfo);
    }

    public void failure()
    {
    }

    public void end()
    {
    }
}

public class FirCaptureFeedback : Feedback
{
    public FIR Template;

    public void start()
    {
    }

    public void processingImage(Cognitec.FRsdk.Image img)
    {
    }

    public void eyesFound(Cognitec.FRsdk.Eyes.Location eyes)
    {
    }

    public void eyesNotFound()
    {
    }

    public void success(FIR src)
    {
        // Template stays null unless success runs; CreateIndex relies on that to detect failure.
        Template = src;
    }

    public void failure()
    {
    }

    public void end()
    {
    }
}

public class FrameCaptureDevice : CaptureDevice
{
    private bool _stopped;
    private CapturedFrame _lastFrame;

    public Cognitec.FRsdk.Image capture()
    {
        // The frame handed out last time is released here, so it stays pinned until the processor
        // asks for the next image.
        if (_lastFrame != null)
        {
            _lastFrame.Dispose();
            _lastFrame = null;
        }
        while (!_stopped)
        {
            // On a null result the loop re-checks _stopped, which is how Stop ends the wait.
            var frame = frameQueue.Dequeue(500);
            if (frame != null)
            {
                _lastFrame = frame;
                return frame;
            }
            if (_lastFrame != null)
            {
                _lastFrame.Dispose();
                _lastFrame = null;
            }
        }
        // After Stop the processor receives an empty frame of zero size stamped DateTime.MinValue.
        return new CapturedFrame(DateTime.MinValue, null, 0,0);
    }
    public void Stop()
    {
        _stopped = true;
    }

    public void ReportEyeLocations(Cognitec.FRsdk.Image img, Cognitec.FRsdk.Eyes.Location[] eyes) {}

    public bool configure() { return false;}

    public uint exposure() { return 0;}

    public uint gain() { return 0; }

    public VideoFormat getVideoFormat() { return new VideoFormat(new MemoryStream()); }

    public Cognitec.FRsdk.Image release() { return capture(); }

    public bool setVideoFormat(VideoFormat v) { return false; }

    public bool videoFormatDialog() { return false; }

    public void control(Cognitec.FRsdk.Image img, Cognitec.FRsdk.Face.Location[] faces) {}


    public DataQueue<CapturedFrame> frameQueue = new DataQueue<CapturedFrame>(1, false, false);
}

public class CapturedFrame : IDisposable, Cognitec.FRsdk.Image
{
    private byte[] _data;
    public DateTime Timestamp;
    private readonly int _width;
    private readonly int _height;
    private GCHandle _handle;
    private IntPtr _pointer;

    public CapturedFrame(DateTime timestamp, byte[] data, int width, int height)
    {
        _data = data;
        Timestamp = timestamp;
        _width = width;
        _height = height;
        // Pinning keeps the pointer from colorRepresentation valid until Dispose frees the handle.
        _handle = GCHandle.Alloc(_data, GCHandleType.Pinned);
        _pointer = _handle.AddrOfPinnedObject();
    }

    ~CapturedFrame()
    {
        try
        {
            Dispose();
        }
        catch (System.Exception e)
        {
            LogManager.LogException(e, "~CognitecFrame");
        }
    }

    public IntPtr colorRepresentation() { return _pointer; }

    public IntPtr grayScaleRepresentation() { return IntPtr.Zero; }

    public uint height() { return (uint)_height; }

    public bool isColor() { return true; }

    /// <summary>
    /// FaceEnrollmentFeedback.processingImage parses this back into the timestamp.
    /// </summary>
    public string name() { return Timestamp.ToBinary().ToString(); }

    public uint width() { return (uint)_width; }

    public void Dispose()
    {
        _pointer = IntPtr.Zero;
        _handle.Free();
        _data = null;
        GC.SuppressFinalize(this);
    }
}
