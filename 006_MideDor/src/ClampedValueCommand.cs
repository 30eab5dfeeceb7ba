/*
 * A value command with command 0x113 whose SetValue clamps the value into min..max before storing
 * it.
 */
using System;

 
 internal class ClampedValueCommand : ValueCommand
    {
        protected override UInt16 Command
        {
            get { return 0x113; }
        }

        public void SetValue(UInt16 value, UInt16 max, UInt16 min)
        {


            // Min runs before Max, so when min exceeds max the result is min; for example, value
            // 900, max 500 and min 10 gives 500.
            value = Math.Min(value, max);
            value = Math.Max(value, min);

            currentValue = value;
        }
    }
