/// <summary>
/// Motion detection zone held in coordinates normalized to 0..1 against a reference frame size,
/// together with an index, an enabled flag and a sensitivity.
/// </summary>
public class MotionZone
{
    private bool isEnabled;
    private int positionId;

    private double left;
    private double right;
    private double top;
    private double bottom;

    /// <summary>
    /// Width and height of the zone, which for default zones equal Right and Bottom rather than the
    /// span between the edges.
    /// </summary>
    private double w;
    private double h;

    private double referenceHeight;
    private double referenceWidth;

    private double sensitivity;

    public bool IsEnabled
    {
        get { return isEnabled; }
        set { isEnabled = value; }
    }
    
    public int Index
    {
        get { return positionId; }
        protected set { positionId = value;  }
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
        get { return w; }
        protected set { w = value; }
    }

    public double Height
    {
        get { return h; }
        protected set { h = value; }
    }

    public double ReferenceHeight
    {
        get { return referenceHeight; }
        protected set { referenceHeight = value; }
    }

    public double ReferenceWidth
    {
        get { return referenceWidth; }
        protected set { referenceWidth = value; }
    }

    public double Sensitivity
    {
        get { return sensitivity; }
        protected set { sensitivity = value; }
    }

    /// <summary>
    /// Covers the whole frame: Left and Top are 0; Right, Bottom, Width and Height are 1. Both
    /// reference sizes stay 0, the sensitivity is 50, and the zone is disabled.
    /// </summary>
    public MotionZone()
    {
        Index = 0;
        IsEnabled = false;
        Left = 0;
        Top = 0;
        Width = Right = 1;
        Height = Bottom = 1;
        Sensitivity = 50;
    }

    /// <summary>
    /// Divides pixel coordinates by the base size. For example, x1=160, x2=480 and baseWidth=640
    /// give Left 0.25, Right 0.75 and Width 0.5, or Width 0.75 when isDefault is set. The zone
    /// always starts disabled.
    /// </summary>
    public MotionZone(int positionId, double x1, double y1, double x2, double y2, int baseWidth, int baseHeight, int sensitivity=50, bool isDefault=false)
    {
        Index = positionId;
        IsEnabled = false;

        // The reference sizes must be set before normalizing because NormalizeX and NormalizeY
        // read them, and a zero base size yields infinity or NaN under double division.
        ReferenceWidth = baseWidth;
        ReferenceHeight = baseHeight;

        Left = NormalizeX(x1);
        Top = NormalizeY(y1);
        Right = NormalizeX(x2);
        Bottom = NormalizeY(y2);
        Sensitivity = sensitivity;

        if (!isDefault)
        {
            Width = Right - Left;
            Height = Bottom - Top;
        }
        else
        {
            Width = Right;
            Height = Bottom;
        }
    }

    //перевод значения по оси Ox макроскоп камеры в 0.0 - 1.0
    public double NormalizeX(double val)
    {
        return val / ReferenceWidth;
    }

    //перевод значения по оси Oy макроскоп камеры в 0.0 - 1.0
    public double NormalizeY(double val)
    {
        return val / ReferenceHeight;
    }

    public override bool Equals(object obj)
    {
        // Compares references on object rather than calling an overloaded operator, so the same
        // instance returns early.
        if (this == obj)
        {
            return true;
        }

        // Any MotionZone, including a subclass instance, is compared field by field.
        MotionZone pos = obj as MotionZone;
        if (pos != null)
        {
            return IsEqualTo(pos);
        }

        return false;
    }

    /// <summary>
    /// A constant keeps hashing consistent with Equals for every pair of zones, because all zones
    /// share the same hash.
    /// </summary>
    public override int GetHashCode()
    {
        return 1;
    }

    /// <summary>
    /// Requires the same enabled flag and index, then compares each edge, size, reference size and
    /// sensitivity with double.Equals, which, unlike ==, treats NaN as equal to NaN.
    /// </summary>
    protected bool IsEqualTo(MotionZone obj)
    {
        if (IsEnabled == obj.IsEnabled && Index == obj.Index)
        {
            if (Left.Equals(obj.Left))
            {
                if (Right.Equals(obj.Right))
                {
                    if (Top.Equals(obj.Top))
                    {
                        if (Bottom.Equals(obj.Bottom))
                        {
                            if (Width.Equals(obj.Width))
                            {
                                if (Height.Equals(obj.Height))
                                {
                                    if (ReferenceHeight.Equals(obj.ReferenceHeight))
                                    {
                                        if (ReferenceWidth.Equals(obj.ReferenceWidth))
                                        {
                                            return Sensitivity.Equals(obj.Sensitivity);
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
