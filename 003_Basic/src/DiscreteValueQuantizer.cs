/*
 * Maps an integer to one entry of a fixed lookup table by scaling its magnitude onto the table's
 * index range, clamping the index, and optionally giving the entry the input's sign.
 */
using System;
using System.Data;

public class DiscreteValueQuantizer
{
	private readonly int[] _normalizedDiscreteValues = null;
	private readonly int _minValue;
	private readonly int _maxValue;
	private readonly bool _signed;

	LinearScale _scale = null;

	public DiscreteValueQuantizer(int minValue, int maxValue, int[] normalizedDiscreteValues, bool signed = false)
	{
		_normalizedDiscreteValues = normalizedDiscreteValues;
		_minValue = minValue;
		_maxValue = maxValue;
		_signed = signed;

		if (normalizedDiscreteValues == null)
		{
			throw new NoNullAllowedException("normalizedDiscreteValues");
		}

		if (normalizedDiscreteValues.Length == 0)
		{
			throw new ArgumentException("normalizedDiscreteValues.Length");
		}
	}

	public int Quantize(int value)
	{
		int count = _normalizedDiscreteValues.Length;
		int absValue = Math.Abs(value);

		_scale = new LinearScale(_maxValue, _minValue,
								 count, 0);

		int index = (int)_scale.Interpolate(absValue);

		// The cast truncates toward zero, and the clamp sends any out-of-range index to the first
		// or last entry.
		int result = _normalizedDiscreteValues[MathHelper.Clamp(index, 0, count - 1)];

		if (_signed)
		{
			// An entry of 3 for input -7 becomes -3, and input 0 always yields 0.
			result *= Math.Sign(value);
		}

		return result;
	}
}
