/*
 * Builds a preset command whose command word is 0x200 OR'd with the preset index. Its own
 * ToHexString splits the base 4-digit command slot into a 3-digit command and a 1-digit flags
 * field.
 */
using System;

 
 internal class PresetCommand : BoschCommand
    {
        private UInt16 _presetIndex;

        private UInt16 Flags
        {
            get { return (UInt16)(0); }
        }

        protected override UInt16 Length
        {
            get { return 0x6; }
        }

        protected override UInt16 Command
        {
            // Index 5 gives 0x205, and the whole string becomes "0x800006205081".
            get { return (UInt16)(0x200 | _presetIndex); }
        }

        protected override Byte Subcode
        {
            get { return 0x81; }
        }

        public void SetPresetIndex(Int32 index)
        {
            // The cast keeps only the low 16 bits of the index.
            _presetIndex = (UInt16)index;
        }

        public override String ToHexString()
        {
            var b = String.Format(
                "0x{0:x2}{1:x4}{2:x3}{3:x1}{4:x2}",
                (Byte)0x80,
                Length,

                Command,
                Flags,
                Subcode);

            return b;
        }
    }
