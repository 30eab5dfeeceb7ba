/*
 * Drives a pan-tilt-zoom camera by writing binary command frames to a stream. MoveTo turns a
 * clicked point into a direction code plus step offsets and sends a move frame pair, and ShowRect
 * turns a rectangle into an area-zoom frame pair. Each frame is built as a struct holding its byte
 * and text pieces, with a computed length and checksum. The matching GetFrameBytes overload then
 * serializes it field by field. Every command is sent twice, first with type 1 and then with type
 * 2.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using Gardalor.Frames;
using Basic.Compat;
using Basic.Data;
using Basic.Device.Capture;
using Basic.Device.Ptz;
using Basic.Design.RealTimePreview;
using Basic.Device.Ptz.Contracts;

#region MelnonexPTZController

class PtzOverRTSPMelnonexController : MelnonexPtzController
{
    private const int MaxStep = 62;
    private const int UpLeft = 9;
    private const int UpLeftArea = 41;
    private const int UpRight = 10;
    private const int UpRightArea = 42;
    private const int DownLeft = 5;
    private const int DownLeftArea = 37;
    private const int DownRight = 6;
    private const int DownRightArea = 38;
    private const int MoveChecksumBase = 25;
    private const int ZoomChecksumOffset = 38;

    #region ctor

    /// <summary>
    /// Enables area zoom and point moves, which ShowRect and MoveTo implement, and disables wiper
    /// control.
    /// </summary>
    public PtzOverRTSPMelnonexController(Func<Stream> stream, string host_name)
        : base(stream, host_name)
    {
        PtzCapabilities.AreaZoomSupports = true;
        PtzCapabilities.MoveToSupports = true;
        PtzCapabilities.WipersControlSupports = false;
    }

    #endregion
    #region Base Moving

    /// <summary>
    /// The point is in frame pixels. The direction comes from its quadrant relative to the centre,
    /// and GetAdX scales the offsets to 0..61 on each axis.
    /// </summary>
    public override void MoveTo(Point point, System.Drawing.Size size)
    {
        int direction;
        Point adPoint;

        DirectionCalculation(point, size, out adPoint, out direction);

        Move(direction, adPoint.X, adPoint.Y);
    }

    #endregion
    #region Frames

    /// <summary>
    /// One move command; its field order matches the write order in GetFrameBytes(MoveFrame).
    /// </summary>
    private struct MoveFrame
    {
        public readonly byte[] Header;
        public readonly byte[] Prefix;
        public readonly byte[] Footer;
        public readonly byte[] TagBytes;

        public readonly string PanText;
        public readonly byte Separator;
        public readonly string TiltText;
        public readonly string ZoomText;
        public readonly byte[] Terminator;
        public readonly string ChecksumText;
        public readonly byte[] EndBytes;

        public MoveFrame(int direction, int sensitivity, int unknown, byte[] tab, int steps = 1)
        {
            Header = HEAD;
            Prefix = tab;
            Footer = RETURN;
            TagBytes = new byte[] {0x39, 0x09, 0x32, 0x34, 0x36, 0x09, 0x38, 0x09,  0x30, 0x09, 0x38, 0x32, 0x09};


            PanText = direction.ToString();
            Separator = 0x09;
            TiltText = sensitivity.ToString();
            ZoomText = unknown.ToString();
            Terminator = new byte[] { 0x09, 0x36, 0x33, 0x09 };
            // The checksum covers the three numeric values; for example, 9, 30 and 20 give
            // (25+9+30+20)%128 = 84.
            ChecksumText = GetMoveChecksum(direction, sensitivity, unknown).ToString();
            EndBytes = new byte[] { 0x09, 0x31, 0x09, 0x30, 0x0A, 0x0A, 0x0A};
            // The second frame of each pair differs from the first only in this byte.
            if (steps == 2)
                EndBytes[1] = 0x32;
            // Each separator counts as one byte. The total goes into header byte 6, and the total
            // minus the header length goes into byte 18. The byte cast keeps only the low eight
            // bits, so lengths above 255 wrap.
            int messageLen = Header.Length + Prefix.Length + Footer.Length + TagBytes.Length + PanText.Length + 1 + TiltText.Length + 1 + ZoomText.Length + Terminator.Length + EndBytes.Length + ChecksumText.Length;
            Header[6] = (byte)messageLen;
            Header[18] = (byte)(messageLen - Header.Length);
        }
    }

    /// <summary>
    /// Writes the header, prefix, footer and tag bytes, then the pan, tilt and zoom text, each
    /// followed by its delimiter, then the checksum and the end bytes.
    /// </summary>
    private byte[] GetFrameBytes(MoveFrame frame)
    {
        MemoryStream ms = new MemoryStream();
        ms.Write(frame.Header, 0, frame.Header.Length);
        ms.Write(frame.Prefix, 0, frame.Prefix.Length);
        ms.Write(frame.Footer, 0, frame.Footer.Length);
        ms.Write(frame.TagBytes, 0, frame.TagBytes.Length);

        byte[] dr = MelnonexPtzController.GetBytesWithTrailingZeroes(frame.PanText);
        ms.Write(dr, 0, dr.Length);
        ms.WriteByte(frame.Separator);

        byte[] sens = MelnonexPtzController.GetBytesWithTrailingZeroes(frame.TiltText);
        ms.Write(sens, 0, sens.Length);
        ms.WriteByte(frame.Separator);

        byte[] unk = MelnonexPtzController.GetBytesWithTrailingZeroes(frame.ZoomText);
        ms.Write(unk, 0, unk.Length);
        ms.Write(frame.Terminator, 0, frame.Terminator.Length);

        byte[] chs = MelnonexPtzController.GetBytesWithTrailingZeroes(frame.ChecksumText);
        ms.Write(chs, 0, chs.Length);

        ms.Write(frame.EndBytes, 0, frame.EndBytes.Length);

        return ms.ToArray();
    }

    public override void ShowRect(Rectangle rect, System.Drawing.Size size)
    {
        // k maps frame pixels to the 62-step scale, so a rectangle as wide as the frame gives
        // width 62. For example, frame width 640 and rectangle width 160 give k ≈ 10.32 and width
        // 15.
        double k = size.Width / 62.0;
        Int32 width = (Int32)(rect.Width / k);

        Point adPoint;
        int dir;
        // Only the offsets are kept from this call. The direction is recomputed as an area code
        // from the rectangle's top-left corner.
        DirectionCalculation(new Point(rect.X, rect.Y), size, out adPoint, out dir);
        dir = GetDirection(new Point(rect.X, rect.Y), new Point(size.Width / 2, size.Height / 2), true);

        AreaZoom(dir, adPoint.X, adPoint.Y, width);
    }

    /// <summary>
    /// Area-zoom command. It carries four numbers instead of three and puts the checksum before the
    /// closing bytes.
    /// </summary>
    private struct PtzZoomCommand
    {
        public readonly byte[] Header;
        public readonly byte[] Prefix;
        public readonly byte[] Footer;
        public readonly byte[] TagBytes;

        public readonly string PanText;
        public readonly byte Separator;
        public readonly string TiltText;
        public readonly string ZoomText;
        public readonly string SpeedText;
        public readonly string ChecksumText;
        public readonly byte[] Terminator;
        public PtzZoomCommand(int x, int y, int width, byte[] tab, int wid, int type = 1)
        {
            Header = HEAD;
            Prefix = tab;
            Footer = RETURN;
            TagBytes = new byte[] { 0x39, 0x09, 0x32, 0x34, 0x36, 0x09, 0x38, 0x09, 0x30, 0x09, 0x38, 0x32, 0x09 };

            PanText = x.ToString();
            Separator = 0x09;
            TiltText = y.ToString();
            ZoomText = width.ToString();
            SpeedText = wid.ToString();
            // For example, 41, 10, 5 and 20 give |(76-38)%128| = 38. A sum below 38 leaves a
            // negative remainder, so a sum of 30 gives |-8| = 8.
            ChecksumText = GetZoomChecksum(x, y, width, wid).ToString();
            Terminator = new byte[] { 0x09, 0x31, 0x09, 0x30, 0x0A, 0x0A, 0x0A };
            if (type == 2)
            {
                Terminator[1] = 0x32;
            }

            // Four separators are counted, matching the four written in
            // GetFrameBytes(PtzZoomCommand).
            int messageLen = Header.Length + Prefix.Length + Footer.Length + TagBytes.Length + PanText.Length + 1 + TiltText.Length + 1 + ZoomText.Length + 1 + SpeedText.Length + 1 + Terminator.Length + ChecksumText.Length;
            Header[6] = (byte)messageLen;
            Header[18] = (byte)(messageLen - Header.Length);
        }
    }

    private byte[] GetFrameBytes(PtzZoomCommand frame)
    {
        MemoryStream ms = new MemoryStream();
        ms.Write(frame.Header, 0, frame.Header.Length);
        ms.Write(frame.Prefix, 0, frame.Prefix.Length);
        ms.Write(frame.Footer, 0, frame.Footer.Length);
        ms.Write(frame.TagBytes, 0, frame.TagBytes.Length);

        byte[] bytesP22 = MelnonexPtzController.GetBytesWithTrailingZeroes(frame.PanText);
        ms.Write(bytesP22, 0, bytesP22.Length);
        ms.WriteByte(frame.Separator);


        byte[] bytesP23 = MelnonexPtzController.GetBytesWithTrailingZeroes(frame.TiltText);
        ms.Write(bytesP23, 0, bytesP23.Length);
        ms.WriteByte(frame.Separator);

        byte[] bytesP24 = MelnonexPtzController.GetBytesWithTrailingZeroes(frame.ZoomText);
        ms.Write(bytesP24, 0, bytesP24.Length);
        ms.WriteByte(frame.Separator);

        byte[] bytesWidth = MelnonexPtzController.GetBytesWithTrailingZeroes(frame.SpeedText);
        ms.Write(bytesWidth, 0, bytesWidth.Length);
        ms.WriteByte(frame.Separator);

        byte[] bytesChSum = MelnonexPtzController.GetBytesWithTrailingZeroes(frame.ChecksumText);
        ms.Write(bytesChSum, 0, bytesChSum.Length);

        ms.Write(frame.Terminator, 0, frame.Terminator.Length);


        return ms.ToArray();
    }

    #endregion

    private static int GetMoveChecksum(int direction, int x, int y)
    {
        // The result stays in 0..127 when the inputs are non-negative.
        return (MoveChecksumBase + direction + x + y) % 128;
    }

    private static int GetZoomChecksum(int direction, int x, int y, int width)
    {
        return Math.Abs((direction + x + y + width - ZoomChecksumOffset) % 128);
    }



    /// <summary>
    /// Writes the two frames in order on the same stream; steps 1 and then 2 select the differing
    /// end byte.
    /// </summary>
    private void Move(int direction, int sensitivity, int unknown)
    {
        MoveFrame first = new MoveFrame(direction, sensitivity, unknown, START, 1);
        byte[] da = GetFrameBytes(first);

        stream.Write(da, 0, da.Length);

        first = new MoveFrame(direction, sensitivity, unknown, START, 2);
        da = GetFrameBytes(first);

        stream.Write(da, 0, da.Length);
    }

    private void AreaZoom(int type, int x, int y, int width)
    {
        // Arguments shift by position: the direction code fills the first numeric field, x and y
        // fill the next two, START becomes the prefix, and width fills the fourth field.
        PtzZoomCommand first = new PtzZoomCommand(type, x, y, START, width, 1);

        var da = GetFrameBytes(first);

        stream.Write(da, 0, da.Length);

        first = new PtzZoomCommand(type, x, y, START, width, 2);

        da = GetFrameBytes(first);

        stream.Write(da, 0, da.Length);
    }

    private static int GetAdX(int width, int x)
    {
        // Integer halving drops an odd pixel. The offset is the distance from the centre on a
        // 62-step scale, the same on either side. For example, width 640 and x 160 give k ≈ 5.16
        // and 160/5.16 = 31.
        int halfWidth = width/2;

        var k = halfWidth/62.0;
        // A value of 62, reached only at the edge (x = 0), is capped to 61.
        int AdX = Math.Min((int)(Math.Abs((halfWidth - x))/k), MaxStep - 1);

        return AdX;
    }

    private static int GetDirection(Point p0, Point po, bool secondType)
    {
        // Comparisons are strict, so a point on either centre line matches no quadrant and falls
        // through to the exception. Each area code is the plain code plus 32.
        if (p0.X < po.X && p0.Y < po.Y)
        {
            return secondType ? UpLeftArea : UpLeft;
        }
        if ( p0.X < po.X && p0.Y > po.Y)
        {
            return secondType ? DownLeftArea : DownLeft;
        }

        if (p0.X > po.X && p0.Y < po.Y)
        {
            return secondType ? UpRightArea : UpRight;
        }


        if (p0.X > po.X && p0.Y > po.Y)
        {
            return secondType ? DownRightArea : DownRight;
        }

        throw new PtzControllerException("Невозможно определить направление движения");
    }

    private void DirectionCalculation(Point point, System.Drawing.Size size, out Point adPoint, out int direction)
    {
        // The centre is found by integer division; for example, 640x480 gives (320, 240).
        Point po = new Point(size.Width / 2, size.Height / 2);

        direction = GetDirection(point, po, false);
        adPoint = CalculateAdPoint(size, point);
    }

    private Point CalculateAdPoint(System.Drawing.Size size, Point point)
    {
        return new Point(GetAdX(size.Width, point.X), GetAdX(size.Height, point.Y));
    }

}

#endregion
