/*
 * Maps a discrete input, such as a camera movement step, to an entry of a fixed table. The
 * absolute input goes through a RangeMapper2 built from the input bounds and the table length. The
 * result is truncated to an index and clamped into the table. The entry's sign follows the input's
 * sign when delta mode is on.
 */
using System;

/// <summary> Данный класс реализует таблицу зависимости перемещения камеры от перевода в градусы. </summary>
public class DiscreteValueMapper
{
    private readonly int[] normalizedDiscreteValues;
    private readonly int minDiscreteValue;
    private readonly int maxDescreteValue;
    private readonly bool isDeltaDiscreteValue;
    private RangeMapper2 waveGenerator;

    public DiscreteValueMapper(int aMinDiscreteValue, int aMaxDescreteValue, int[] aNormalizedDiscreteValues, bool isDeltaDiscreteValue = false)
    {
        this.normalizedDiscreteValues = aNormalizedDiscreteValues;

        minDiscreteValue = aMinDiscreteValue;
        maxDescreteValue = aMaxDescreteValue;

        this.isDeltaDiscreteValue = isDeltaDiscreteValue;

        // The checks run after the fields are assigned, but a throw means no instance is ever
        // returned.
        if (aNormalizedDiscreteValues == null)
        {
            throw new System.Data.NoNullAllowedException("normalizedDiscreteValues");
        }

        if (aNormalizedDiscreteValues.Length == 0)
        {
            throw new ArgumentException("normalizedDiscreteValues.Length");
        }
    }

    /// <summary> Вычислить перемещение камеры</summary>
    public int MapInputToValue(int aDiscreteValue)
    {
        int length = normalizedDiscreteValues.Length;

        // int.MinValue makes Math.Abs throw an OverflowException.
        var absDiscreteValue = Math.Abs(aDiscreteValue);

        // The mapper is rebuilt on every call, so the field holds only the last call's instance.
        waveGenerator = new RangeMapper2((double)maxDescreteValue, (double)minDiscreteValue, (double)length, 0.0);
        
        int scaledValueIndex = (int)this.waveGenerator.ToTarget( (double)absDiscreteValue );
        
        // The cast truncates toward zero. A 5-entry table clamps an index of 7 to 4, and any
        // negative index to 0.
        int scaledValueIndex_constr = MathUtils.Clamp(scaledValueIndex, 0, length - 1);

        int mappedValue = normalizedDiscreteValues[scaledValueIndex_constr];

        // Math.Sign returns 0 for a zero input, which zeroes the entry; a table value of 5 with
        // input -3 gives -5.
        if (isDeltaDiscreteValue)
        {
            // Для некоторых камер действительно есть дельты значений для различных элементов из регионов Zoom и Focus
            mappedValue *= Math.Sign(aDiscreteValue);
        }

        return mappedValue;
    }
}
