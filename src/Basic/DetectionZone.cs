/*
 * Models a rectangular zone in coordinates scaled by the frame size, together with an enabled
 * flag, an index and a sensitivity. The full constructor stores the frame width and height as
 * divisors and converts each pixel edge through X and Y, so in a 640 by 480 frame a pixel x of 320
 * becomes 0.5. Equality compares every stored value, and the hash code is constant, so it stays
 * consistent with that equality while the public enabled flag changes.
 */
using System;
using System.Linq;

namespace Basic
{
    public class DetectionZone
    {
        private bool isEnabled;

        private int index;

        private double left;

        private double right;

        private double top;

        private double bottom;

        private double width;

        private double height;

        private double verticalDivisor;

        private double horizontalDivisor;

        private double sensitivity;

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }
        
        public int Index
        {
            get { return index; }
            protected set { index = value; }
        }
        
        public double Left
        {
            get { return left; }
            protected set { left = value; }
        }
        
        public double Right
        {
            get { return right; }
            protected set { right = value; }
        }
        
        public double Top
        {
            get { return top; }
            protected set { top = value; }
        }
        
        public double Bottom
        {
            get { return bottom; }
            protected set { bottom = value; }
        }
        
        public double Width
        {
            get { return width; }
            protected set { width = value; }
        }
        
        public double Height
        {
            get { return height; }
            protected set { height = value; }
        }
        
        public double VerticalDivisor
        {
            get { return verticalDivisor; }
            protected set { verticalDivisor = value; }
        }
        
        public double HorizontalDivisor
        {
            get { return horizontalDivisor; }
            protected set { horizontalDivisor = value; }
        }
        
        public double Sensitivity { get => sensitivity; protected set => sensitivity = value; }

        /// <summary>
        /// Describes a disabled zone that covers the whole frame, from 0 to 1 on both axes, with
        /// sensitivity 50. The divisors stay 0, so X and Y on such a zone give infinity or NaN
        /// instead of throwing, because the division is done in double.
        /// </summary>
        public DetectionZone()
        {
            Index = 0;
            IsEnabled = false;
            Left = 0;
            Top = 0;
            Right = Width = 1;
            Bottom = Height = 1;
            Sensitivity = 50;
        }

        /// <summary>
        /// Motion parameters
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="x">Camera relative X</param>
        /// <param name="y">Camera relative Y</param>
        /// <param name="maxX">Camera relative maxX</param>
        /// <param name="maxY">Camera relative maxY</param>
        /// <param name="W">Camera width</param>
        /// <param name="H">Camera height</param>
        /// <param name="sens">Camera sensitivity</param>
        /// <param name="absolute">true when maxX and maxY give the zone size instead of its far corner</param>
        public DetectionZone(int index, double x, double y, double maxX, double maxY, int W, int H, int sens = 50, bool absolute = false)
        {
            Index = index;
            IsEnabled = false;
            // The divisors are set first because the X and Y calls below divide by them.
            HorizontalDivisor = W;
            VerticalDivisor = H;
            Left = X(x);
            Top = Y(y);
            Right = X(maxX);
            Bottom = Y(maxY);
            Sensitivity = sens;
            // With W=640, H=480, x=160, y=120, maxX=480 and maxY=360, the result is Left=Top=0.25,
            // Right=Bottom=0.75 and Width=Height=0.5. No ordering is checked, so a maxX below x
            // gives a negative Width.
            if (!absolute)
            {
                Width = Right - Left;
                Height = Bottom - Top;
            }
            else
            {
                // In absolute mode maxX and maxY are taken as the size, so Right and Bottom are
                // then the near edge plus that size.
                Width = Right;
                Height = Bottom;
                // For example, Left=0.25 with maxX=320 and W=640 gives Width=0.5 and Right=0.75.
                Right = Left + Width;
                Bottom = Top + Height;
            }
        }

        /// <summary>
        /// Converts a pixel X to a fraction of the frame width, for example 160 / 640 = 0.25.
        /// </summary>
        public double X(double x)
        {
            return x / HorizontalDivisor;
        }

        public double Y(double y)
        {
            return y / VerticalDivisor;
        }

        public override bool Equals(object obj)
        {
            // Here == on object compares references, so this only short-cuts the same instance;
            // any other DetectionZone, including a subclass instance, goes through the field
            // comparison.
            if (this == obj)
            {
                return true;
            }
            DetectionZone other = obj as DetectionZone;
            return other != null && Equals(other);
        }

        /// <summary>
        /// Every zone lands in the same bucket, so hashed collections compare a lookup against each
        /// stored zone.
        /// </summary>
        public override int GetHashCode()
        {
            return 1;
        }
     
        /// <summary>
        /// Compares all ten backing values and stops at the first difference. double.Equals treats
        /// two NaN values as equal, which == would not, so a zone with NaN edges still equals
        /// itself. other must be non-null, which the public overload ensures.
        /// </summary>
        protected bool Equals(DetectionZone other)
        {
            if (IsEnabled == other.IsEnabled && Index == other.Index)
            {
                if (Left.Equals(other.Left))
                {
                    if (Right.Equals(other.Right))
                    {
                        if (Top.Equals(other.Top))
                        {
                            if (Bottom.Equals(other.Bottom))
                            {
                                if (Width.Equals(other.Width))
                                {
                                    if (Height.Equals(other.Height))
                                    {
                                        if (VerticalDivisor.Equals(other.VerticalDivisor))
                                        {
                                            if (HorizontalDivisor.Equals(other.HorizontalDivisor))
                                            {
                                                return Sensitivity.Equals(other.Sensitivity);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
