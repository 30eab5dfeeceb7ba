using System;

namespace Gardalor.Analysis
{
    /// <summary>
    /// One moving object of a motion map: the columns (motionX) and rows (motionY) of its pixels in
    /// a map of MapWidth by MapHeight, their bounds, and what was recognised in it (ObjectDescription).
    /// </summary>
    public class MotionObject
    {
        public short[] motionX;
        public short[] motionY;
        public short MinX, MinY, MaxX, MaxY;
        public short MapWidth, MapHeight;
        public IMotionObjectDescription ObjectDescription;
        /// <summary>The object's id, kept from frame to frame by whatever tracks it.</summary>
        public Guid id;
        /// <summary>Text about the object from whoever found it.</summary>
        public string Info;

        public MotionObject(short[] xs, short[] ys, short mapWidth, short mapHeight)
        {
            MapWidth = mapWidth;
            MapHeight = mapHeight;
            motionX = new short[0];
            motionY = new short[0];
            MinX = MinY = short.MaxValue;
            MaxX = MaxY = short.MinValue;
            AddMotionPixels(xs, ys);
        }

        public int ObjectPixelsCount { get { return motionX.Length; } }

        public short ObjectWidth { get { return ObjectPixelsCount == 0 ? (short)0 : (short)(MaxX - MinX + 1); } }

        public short ObjectHeight { get { return ObjectPixelsCount == 0 ? (short)0 : (short)(MaxY - MinY + 1); } }

        /// <summary>
        /// The bounds of the object's pixels; empty for an object without pixels.
        /// </summary>
        public System.Windows.Rect Response { get { return ObjectPixelsCount == 0 ? System.Windows.Rect.Empty : new System.Windows.Rect(MinX, MinY, ObjectWidth, ObjectHeight); } }

        public System.Windows.Rect GetRect()
        {
            return Response;
        }

        /// <summary>
        /// The bounds as shares of the map's width and height.
        /// </summary>
        public System.Windows.Rect GetRelativeResponse()
        {
            System.Windows.Rect r = Response;
            if (r.IsEmpty)
                return r;
            return new System.Windows.Rect(r.X / MapWidth, r.Y / MapHeight, r.Width / MapWidth, r.Height / MapHeight);
        }

        public void AddMotionPixels(short[] xs, short[] ys)
        {
            int old = motionX.Length;
            Array.Resize(ref motionX, old + xs.Length);
            Array.Resize(ref motionY, old + ys.Length);
            Array.Copy(xs, 0, motionX, old, xs.Length);
            Array.Copy(ys, 0, motionY, old, ys.Length);
            for (int i = 0; i < xs.Length; i++)
            {
                if (xs[i] < MinX) MinX = xs[i];
                if (xs[i] > MaxX) MaxX = xs[i];
                if (ys[i] < MinY) MinY = ys[i];
                if (ys[i] > MaxY) MaxY = ys[i];
            }
        }

        /// <summary>
        /// Grows the bounds by the given share of the object's size (half of it on each side), within
        /// the map.
        /// </summary>
        public void ExtendMotionObject(double share)
        {
            if (ObjectPixelsCount == 0)
                return;
            int dx = (int)(ObjectWidth * share / 2);
            int dy = (int)(ObjectHeight * share / 2);
            MinX = (short)Math.Max(0, MinX - dx);
            MinY = (short)Math.Max(0, MinY - dy);
            MaxX = (short)Math.Min(MapWidth - 1, MaxX + dx);
            MaxY = (short)Math.Min(MapHeight - 1, MaxY + dy);
        }
    }
}
