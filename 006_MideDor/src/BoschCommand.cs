/*
 * Abstract base for hex command strings: subclasses give length, command and subcode, and
 * ToHexString writes them after a fixed 0x80 byte.
 */
using System;

 
 internal abstract class BoschCommand
    {
        protected abstract UInt16 Length { get; }

        protected abstract UInt16 Command { get; }

        protected abstract Byte Subcode { get; }

        public virtual String ToHexString()
        {
            // Each field is zero-padded lowercase hex: a 2-digit lead byte, a 4-digit length, a
            // 4-digit command and a 2-digit subcode. For example, IrisCommand yields
            // "0x800006012601".
            var b = String.Format(
                "0x{0:x2}{1:x4}{2:x4}{3:x2}",
                (Byte)0x80,
                Length,

                Command,
                Subcode);

            return b;
        }
    }
