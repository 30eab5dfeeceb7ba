using System;
using System.Windows;

namespace Gardalor.GUI
{
    /// <summary>
    /// The arrow across a line's middle that shows a direction of crossing: its shaft and the two strokes of its head.
    /// </summary>
    public static class DrawArrowHelper
    {
        private const double ArrowLength = 25;
        private const double HeadLength = 8;
        private const double HeadHalfWidth = 6;

        /// <summary>
        /// forward: the arrow points to the left of the line drawn from (x1, y1) to (x2, y2); else to its right.
        /// </summary>
        public static void GetArrowCrd(bool forward, double x1, double y1, double x2, double y2,
            ref Point shaftStart, ref Point shaftEnd, ref Point head1Start, ref Point head1End, ref Point head2Start, ref Point head2End)
        {
            var along = new Vector(x2 - x1, y2 - y1);
            if (along.Length > 0)
                along.Normalize();
            var normal = new Vector(along.Y, -along.X);
            if (!forward)
                normal = -normal;

            shaftStart = new Point((x1 + x2) / 2, (y1 + y2) / 2);
            shaftEnd = shaftStart + normal * ArrowLength;
            head1Start = shaftEnd;
            head1End = shaftEnd - normal * HeadLength + along * HeadHalfWidth;
            head2Start = shaftEnd;
            head2End = shaftEnd - normal * HeadLength - along * HeadHalfWidth;
        }
    }
}
