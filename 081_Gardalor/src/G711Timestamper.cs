/*
 * Keeps a 32-bit audio timestamp that starts at a random value and grows by the number of samples
 * passed to Advance.
 */
using System;
using Gardalor.Util;

class G711Timestamper
{
    #region Fields

    uint _currentValue = (uint)ThreadSafeRandom.GetRandom(0, Int32.MaxValue);

    #endregion

    #region Public methods

    public uint GetValue()
    {
        return _currentValue;
    }

    public uint Advance(int samplesCount)
    {
        _currentValue += (uint)samplesCount;

        return _currentValue;
    }

    #endregion
}
