/*
 * Builds a speed command that appends a 4-digit hex value set by SetScaledSpeed from a speed and a
 * factor.
 */
using System;

internal class ScaledSpeedCommand: BoschCommand
    {
        protected UInt16 scaledSpeed;

        protected override UInt16 Length
        {
            get { return 0x06; }
        }

        protected override UInt16 Command
        {
            get { return 0x126; }
        }

        protected override Byte Subcode
        {
            get { return 0x03; }
        }

        public override String ToHexString()
        {
            var b = base.ToHexString();
            b += String.Format("{0:x4}", scaledSpeed);
            return b;
        }

        public void SetScaledSpeed(UInt16 speed, Double factor)
        {
            // The speed is handled in tenths, scaled, clamped to 1..12 and truncated back to
            // tenths, giving a value from 10 to 120. For example, speed 50 and factor 1.5 give 75,
            // written as "004b".
            var baseValue = speed / 10d;
            var scaled = baseValue * factor;
            scaled = Math.Max(scaled, 1d);
            scaled = Math.Min(scaled, 12d);

            var result = (UInt16)(scaled * 10d);

            scaledSpeed = result;
        }
    }
