/*
 * Turns FRsdk enrollment callbacks into face results and feeds the SDK with frames from a queue
 * instead of a camera. EnrollmentCallback keeps state per frame: processingImage stores the image
 * size and a timestamp decoded from the image name, eyesFound turns the two eye positions into a
 * face box given as fractions of the image, and success hands the FIR, box, timestamp and eye data
 * to the owning FaceVACSRecognition. GenerateIndexCallback only keeps the FIR it is given.
 * DeviceEmulator serves Frame objects taken from a DataQueue as captured images. Frame pins a byte
 * buffer for the SDK and writes its timestamp into the image name, which is the name
 * processingImage parses back.
 */
using System;

using System.Linq;

using Gardalor.Archiving;
using Cognitec.FRsdk;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows;
namespace FaceVACSPlugin
{
    using Image = Cognitec.FRsdk.Image;
    /// <summary>
    /// Окончательный интерфейс обратного вызова.
    /// </summary>
    public class EnrollmentCallback : Cognitec.FRsdk.Enrollment.Feedback
    {
        /// <summary>
        /// Receives each accepted FIR through ProcessdFIR in success.
        /// </summary>
        private FaceVACSRecognition owner;
        private Image frame;
        #region Eyes
        /// <summary>
        /// Replaced by a new object on every eyesFound call and passed on with the FIR in success.
        /// </summary>
        private EyesInfo eyesInfo;
        #endregion

        /// <summary>
        /// Decoded from the image name, so each frame's FIR is tagged with its own capture time.
        /// </summary>
        private DateTime currFrameDT;
        #region Face
        /// <summary>
        /// Holds fractions of image width and height. It is set to Rect.Empty when the computed
        /// size is negative, and success then drops the FIR.
        /// </summary>
        private Rect faceRect;
        /// <summary>
        /// Kept as double so the divisions in eyesFound give fractions, not integer quotients.
        /// </summary>
        private double imgW;
        private double imgH;
        #endregion

        public EnrollmentCallback(FaceVACSRecognition owner)
        {
            this.owner = owner;
        }

        public void start() { }

        /// <summary>
        /// A null image is ignored, so the previous frame's size and timestamp stay in place. The
        /// name must be a decimal long such as Frame.name produces; any other text makes long.Parse
        /// throw.
        /// </summary>
        public void processingImage(Image img)
        {
            if (img == null)
                return;
            this.frame = img;
            imgW = (int)img.width();
            imgH = (int)img.height();
            currFrameDT = DateTime.FromBinary(long.Parse(img.name()));
        }

        public void eyesFound(Cognitec.FRsdk.Eyes.Location eyes)
        {
            eyesInfo                 = new EyesInfo();
            eyesInfo.FirstConfidence = eyes.firstConfidence;
            eyesInfo.FirstX          = eyes.first.x;
            eyesInfo.FirstY          = eyes.first.y;
            eyesInfo.SecondConfidence = eyes.secondConfidence;
            eyesInfo.SecondX = eyes.second.x;
            eyesInfo.SecondY = eyes.second.y;

            // The box reaches 1.46 eye distances beyond each eye horizontally. For example, eyes
            // at (100,200) and (140,200) give dist = 40*1.46 = 58.4, xFirst = 41 and xSecond =
            // 198.
            var dX = eyes.first.x - eyes.second.x;
            var dY = eyes.first.y - eyes.second.y;
            var dist = Math.Sqrt(dX * dX + dY * dY) * 1.46;
            //добавляем расстояние между глазами к первому в обе стороны
            var xFirst = (int)(eyes.first.x - dist);
            // The left edge is clamped to the image and the right edge below to the last pixel
            // column.
            if (xFirst < 0) xFirst = 0;
            var xSecond = (int)(eyes.second.x + dist);
            if (xSecond >= imgW) xSecond = (int)(imgW - 1);
            //для назизбежания проблем с неравномерным увеличение лица по горизонтали и вертикали, выбираем ширину головы за высоту
            double h = xSecond - xFirst + 1;
            var w = h;
            // The box is centred vertically on the larger eye y. With middleY 200 and h 158,
            // yStart is 121 and yEnd is 279.
            var middleY = Math.Max(eyes.first.y, eyes.second.y);
            var yStart = (int)(middleY - h / 2);
            if (yStart < 0) yStart = 0;
            var yEnd = (int)(middleY + h / 2);
            if (yEnd >= imgH) yEnd = (int)(imgH - 1);
            // The height is recomputed after clamping, so near the top or bottom edge the box is
            // shorter than it is wide.
            h = yEnd - yStart + 1;
            // The WPF Rect constructor throws on a negative width or height, so that case is
            // stored as Rect.Empty instead.
            if (h >= 0 && w >= 0)
                faceRect = new System.Windows.Rect(xFirst / imgW, yStart / imgH, w / imgW, h / imgH);
            else
                faceRect = Rect.Empty;
        }

        public void eyesNotFound() { }

        /// <summary>
        /// Uses the box and timestamp left by the latest eyesFound and processingImage calls.
        /// </summary>
        public void success(Cognitec.FRsdk.FIR src)
        {
            if (faceRect.IsEmpty)
                return;
            owner.ProcessdFIR(currFrameDT, src, faceRect, eyesInfo);
        }

        public void failure() { }

        public void end() { }
    }

    /// <summary>
    /// Collects only the FIR from success. Result stays null if no success arrives and holds the
    /// last one if several do.
    /// </summary>
    public class GenerateIndexCallback : Cognitec.FRsdk.Enrollment.Feedback
    {
        public Cognitec.FRsdk.FIR Result;

        public void start() { }

        public void processingImage(Image img) { }

        public void eyesFound(Cognitec.FRsdk.Eyes.Location eyes) { }

        public void eyesNotFound() { }

        public void success(Cognitec.FRsdk.FIR src) { Result = src; }

        public void failure() { }

        public void end() { }
    }

    
}
namespace FaceVACSPlugin.Util
{
    /// <summary>
    /// Предоставляет изображения с заданных камер, для сквозного прогона.
    /// </summary>
    public class DeviceEmulator : Cognitec.FRsdk.CaptureDevice
    {
        /// <summary>
        /// Once reset sets this, capture stops waiting and returns an empty Frame on every call.
        /// Nothing in this class clears the flag.
        /// </summary>
        private bool resetFlag = false;
        /// <summary>
        /// The frame handed out last. It is disposed on the next capture call, so a returned image
        /// is valid only until then.
        /// </summary>
        private Frame prevFrame = null;
        public DataQueue<Frame> FrameQueue = new DataQueue<Frame>(1);

        /// <summary>
        /// Disposes the previous frame, then calls Dequeue with 500 and loops while it returns
        /// null. Reset is therefore noticed between waits.
        /// </summary>
        public Cognitec.FRsdk.Image capture()
        {
            while (!resetFlag)
            {
                if (prevFrame != null)
                {
                    prevFrame.Dispose();
                    prevFrame = null;
                }
                var frame = FrameQueue.Dequeue(500);
                if (frame != null)
                {
                    prevFrame = frame;
                    return frame;
                }
                
            }
            // After reset the caller gets a Frame with DateTime.MinValue, no buffer and zero size.
            return new Frame(DateTime.MinValue, null, 0, 0);
        }

        public void reset()
        {
            resetFlag = true;
        }

        public void ReportEyeLocations(Cognitec.FRsdk.Image img, Cognitec.FRsdk.Eyes.Location[] eyes) { }

        /// <summary>
        /// The device offers no settings: configure, setVideoFormat and the dialog return false,
        /// and exposure and gain return 0.
        /// </summary>
        public bool configure()
        {
            return false;
        }

        public uint exposure()
        {
            return 0;
        }

        public uint gain()
        {
            return 0;
        }

        public Cognitec.FRsdk.VideoFormat getVideoFormat()
        {
            return new Cognitec.FRsdk.VideoFormat(new MemoryStream());
        }

        /// <summary>
        /// Does the same as capture, so it also blocks until a frame or a reset.
        /// </summary>
        public Cognitec.FRsdk.Image release()
        {
            return capture();
        }

        public bool setVideoFormat(Cognitec.FRsdk.VideoFormat v)
        {
            return false;
        }

        public bool videoFormatDialog()
        {
            return false;
        }

        public void control(Cognitec.FRsdk.Image img, Cognitec.FRsdk.Face.Location[] faces) { }
    }

    /// <summary>
    /// Presents a color byte buffer to the SDK as an FRsdk image.
    /// </summary>
    public class Frame : Cognitec.FRsdk.Image, IDisposable
    {
        private byte[] frameBuffer;
        public DateTime Timestamp;
        private Int32 iWidth;
        private Int32 iHeight;
        /// <summary>
        /// The buffer stays pinned until Dispose, so the pointer given to the SDK does not move
        /// during garbage collection.
        /// </summary>
        private System.Runtime.InteropServices.GCHandle bufferHandle;
        private IntPtr bufferPtr;

        public Frame(DateTime timeStamp, byte[] frameBuffer, int width, int height)
        {
            this.frameBuffer = frameBuffer;
            Timestamp = timeStamp;
            iWidth = width;
            iHeight = height;
            bufferHandle = System.Runtime.InteropServices.GCHandle.Alloc(frameBuffer, System.Runtime.InteropServices.GCHandleType.Pinned);
            bufferPtr = bufferHandle.AddrOfPinnedObject();
        }

        /// <summary>
        /// Frees the pin if Dispose was never called. Dispose suppresses this finalizer after it
        /// has run.
        /// </summary>
        ~Frame()
        {
            Dispose();
        }

        /// <summary>
        /// The SDK reads pixels through this pointer. isColor is true and there is no grayscale
        /// buffer.
        /// </summary>
        public IntPtr colorRepresentation()
        {
            return bufferPtr;
        }

        public IntPtr grayScaleRepresentation()
        {
            return IntPtr.Zero;
        }

        public uint height()
        {
            return (uint)iHeight;
        }

        public bool isColor()
        {
            return true;
        }

        /// <summary>
        /// The ToBinary form keeps the DateTime Kind, and EnrollmentCallback restores it with
        /// DateTime.FromBinary.
        /// </summary>
        public String name()
        {
            return Timestamp.ToBinary().ToString();
        }

        public uint width()
        {
            return (uint)iWidth;
        }

        /// <summary>
        /// Unpins the buffer and drops the reference so the array can be collected.
        /// </summary>
        public void Dispose()
        {
            bufferPtr = IntPtr.Zero;
            bufferHandle.Free();
            frameBuffer = null;
            GC.SuppressFinalize(this);
        }
    }
}
