using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

namespace SymeZo.FrameEncoders
{
    /// <summary>The frame encoders' checks of time passed (Environment.TickCount values).</summary>
    internal static class Helpers
    {
        /// <summary>More than limitMs has passed since lastTick.</summary>
        public static bool IsTimeLimitExceeded(int lastTick, int limitMs)
        {
            return unchecked((uint)(Environment.TickCount - lastTick)) > limitMs;
        }

        /// <summary>More than limitMs has passed since startTick; the start is then taken anew.</summary>
        public static bool IsTimeLimitExceeded(ref int startTick, int limitMs)
        {
            if (!IsTimeLimitExceeded(startTick, limitMs))
                return false;
            startTick = Environment.TickCount;
            return true;
        }

        /// <summary>
        /// No time yet, or more than limitMs passed since lastTick. The time is taken anew when so (onlyWhenExceeded),
        /// or every call (else: lastTick is then the time of the last call).
        /// </summary>
        public static bool TimeLimitExceeded(ref int? lastTick, int limitMs, bool onlyWhenExceeded)
        {
            var exceeded = !lastTick.HasValue || IsTimeLimitExceeded(lastTick.Value, limitMs);
            if (exceeded || !onlyWhenExceeded)
                lastTick = Environment.TickCount;
            return exceeded;
        }
    }
}

namespace SymeZo
{
    /// <summary>
    /// A queue of frames a picture is made of: only a frame that comes whole (its chain starts at an independent frame)
    /// is taken; past its size, and behind the newest by more than bufferingMs, the oldest are dropped.
    /// </summary>
    public class OnlyCompleteFramesQueue : DataQueue<FrameRef>
    {
        private readonly int _bufferingMs;

        public OnlyCompleteFramesQueue(int maxSize = 20, int bufferingMs = 5000, bool needFullDecode = false)
            : base(maxSize, needFullDecode)
        {
            _bufferingMs = bufferingMs;
        }

        protected override bool _FilterAllows(FrameRef data)
        {
            return data != null && !data.FrameWithDepends[0].IsDependentFrame();
        }

        protected override bool _Shrink()
        {
            var shrinked = false;
            var newest = Items.Count == 0 ? DateTime.MinValue : Items.Max(f => f.FrameWrapper.TimeStamp);
            while (Items.Count > MaxItemsSize
                || Items.Count > 1 && (newest - Items.Peek().FrameWrapper.TimeStamp).TotalMilliseconds > _bufferingMs)
            {
                Items.Dequeue().Dispose();
                shrinked = true;
            }
            return shrinked;
        }

        protected override void _Clear()
        {
            foreach (var frame in Items)
                frame.Dispose();
            Items.Clear();
        }
    }

    /// <summary>Picture buffers of a size, made anew only when the one at hand is too small.</summary>
    public static class BitmapHelpers
    {
        public struct BufferInfo
        {
            public byte[] Buffer;
            public int Stride;
        }

        public static BufferInfo ComputeBuffer(byte[] buffer, int width, int height, int bitsPerPixel)
        {
            // Rows of whole bytes, 4-byte aligned.
            var stride = (width * bitsPerPixel / 8 + 3) & ~3;
            if (buffer == null || buffer.Length < stride * height)
                buffer = new byte[stride * height];
            return new BufferInfo { Buffer = buffer, Stride = stride };
        }
    }

    /// <summary>Pictures into JPEG.</summary>
    public static class ImageEncoders
    {
        /// <summary>
        /// Encodes the picture (pixels of 3 or 4 bytes, BGR order, or of 1 byte, a gray level: the decoders' luma; rows
        /// stride apart) as JPEG of the quality (0-100) into output; length is given as output's size and comes back as
        /// the JPEG's. The system's encoder (System.Drawing) does the work.
        /// </summary>
        public static void StdEncodeJPEG(byte[] bitmap, int width, int height, int bytesPerPixel, int stride, byte[] output, ref int length, int quality)
        {
            var format = bytesPerPixel == 4 ? PixelFormat.Format32bppRgb : PixelFormat.Format24bppRgb;
            using (var image = new Bitmap(width, height, format))
            {
                var data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, format);
                try
                {
                    var row = new byte[data.Stride];
                    for (var y = 0; y < height; y++)
                    {
                        if (bytesPerPixel == 1)
                            for (var x = 0; x < width; x++)
                                row[3 * x] = row[3 * x + 1] = row[3 * x + 2] = bitmap[y * stride + x];
                        else
                            Buffer.BlockCopy(bitmap, y * stride, row, 0, width * bytesPerPixel);
                        System.Runtime.InteropServices.Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, data.Stride);
                    }
                }
                finally
                {
                    image.UnlockBits(data);
                }
                var encoder = ImageCodecInfo.GetImageEncoders().First(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
                var parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                using (var jpeg = new MemoryStream())
                {
                    image.Save(jpeg, encoder, parameters);
                    if (jpeg.Length > length)
                        throw new ArgumentException("The JPEG does not fit the output buffer.");
                    length = (int)jpeg.Length;
                    Buffer.BlockCopy(jpeg.GetBuffer(), 0, output, 0, length);
                }
            }
        }
    }
}
