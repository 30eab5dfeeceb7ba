/// <summary>
/// Holds one rectangular detection area in coordinates normalized to the 0..1 range, with an
/// enabled flag, an index and a sensitivity. The constructors set every field and expose them
/// through getters only, except IsEnabled, which callers flip as detection state changes. Equals
/// compares every field, so two areas with the same values count as equal.
/// </summary>
public class IAlarmArea
{
	private bool _isEnabled;

	private int _index;

	private double _left;

	private double _right;

	private double _top;

	private double _bottom;

	private double _width;

	private double _height;

	private double _scaleY;

	private double _scaleX;

	private double _sensitivity;

	public bool IsEnabled
	{
		get
		{
			return _isEnabled;
		}
		set
		{
			_isEnabled = value;
		}
	}

	public int Index
	{
		get
		{
			return _index;
		}
		protected set
		{
			_index = value;
		}
	}

	public double Left
	{
		get
		{
			return _left;
		}
		protected set
		{
			_left = value;
		}
	}

	public double Right
	{
		get
		{
			return _right;
		}
		protected set
		{
			_right = value;
		}
	}

	public double Top
	{
		get
		{
			return _top;
		}
		protected set
		{
			_top = value;
		}
	}

	public double Bottom
	{
		get
		{
			return _bottom;
		}
		protected set
		{
			_bottom = value;
		}
	}

	public double Width
	{
		get
		{
			return _width;
		}
		protected set
		{
			_width = value;
		}
	}

	public double Height
	{
		get
		{
			return _height;
		}
		protected set
		{
			_height = value;
		}
	}

	public double ScaleY
	{
		get
		{
			return _scaleY;
		}
		protected set
		{
			_scaleY = value;
		}
	}

	public double ScaleX
	{
		get
		{
			return _scaleX;
		}
		protected set
		{
			_scaleX = value;
		}
	}

	public double Sensitivity
	{
		get
		{
			return _sensitivity;
		}
		protected set
		{
			_sensitivity = value;
		}
	}

	public IAlarmArea()
	{
		// Defaults describe the whole frame, 0..1 on both axes, with sensitivity 50; ScaleX and
		// ScaleY stay 0 here.
		Index = 0;
		IsEnabled = false;
		Left = 0.0;
		Top = 0.0;
		Width = Right = 1.0;
		Height = Bottom = 1.0;
		Sensitivity = 50.0;
	}

	public IAlarmArea(int index, double left, double top, double right, double bottom, int scaleX, int scaleY, int sensitivity = 50, bool isSizeGiven = false)
	{
		Index = index;
		IsEnabled = false;
		// The scales must be set before the Normalize calls below, which divide by them.
		ScaleX = scaleX;
		ScaleY = scaleY;
		// Example: left 160 with scaleX 640 gives Left 0.25; a scale of 0 yields Infinity or NaN,
		// not an exception.
		Left = NormalizeX(left);
		Top = NormalizeY(top);
		Right = NormalizeX(right);
		Bottom = NormalizeY(bottom);
		Sensitivity = sensitivity;
		// Example with scaleX 640: left 160 and right 320 give Left 0.25, Right 0.5 and Width
		// 0.25; with isSizeGiven the right argument is a width, so Width is 0.5 and Right also
		// holds 0.5.
		if (!isSizeGiven)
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

	public double NormalizeX(double value)
	{
		return value / (double)ScaleX;
	}

	public double NormalizeY(double value)
	{
		return value / (double)ScaleY;
	}

	public override bool Equals(object obj)
	{
		// Reference match short-cuts the field-by-field comparison.
		if (this == obj)
		{
			return true;
		}
		IAlarmArea area = obj as IAlarmArea;
		if (area != null)
		{
			return Equals(area);
		}
		return false;
	}

	public override int GetHashCode()
	{
		return 1;
	}

	protected bool Equals(IAlarmArea other)
	{
		// Doubles are compared with Equals, so two NaN values count as equal here.
		if (IsEnabled == other.IsEnabled && Index == other.Index && Left.Equals(other.Left) && Right.Equals(other.Right) && Top.Equals(other.Top) && Bottom.Equals(other.Bottom) && Width.Equals(other.Width) && Height.Equals(other.Height) && ScaleY.Equals(other.ScaleY) && ScaleX.Equals(other.ScaleX))
		{
			return Sensitivity.Equals(other.Sensitivity);
		}
		return false;
	}
}
