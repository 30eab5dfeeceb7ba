/*
 * Value command, command 0x112, subcode 0x03, that appends its stored value as four hex digits.
 * ClampedValueCommand shares the currentValue field and the formatting.
 */
using System;

 
 internal class ValueCommand : BoschCommand
    {
        protected UInt16 currentValue;

        protected override UInt16 Length
        {
            get { return 0x06; }
        }

        protected override UInt16 Command
        {
            get { return 0x112; }
        }

        protected override Byte Subcode
        {
            get { return 0x03; }
        }

        public override String ToHexString()
        {
            var b = base.ToHexString();
            b += String.Format("{0:x4}", currentValue);
            return b;
        }

        public void SetValue(UInt16 value)

        {
            // The value is stored unchanged, with no range check.
            currentValue = value;
        }
    }
