/*
 * Builds a zoom-position command: length 2, command 0x1b0, subcode 0x80, plus the bytes 07, 05 and
 * the stored position.
 */
using System;

 
 internal class ZoomPositionCommand : BoschCommand
    {
        private const UInt16 PositionPrefixHigh = 7;
        private const UInt16 PositionPrefixLow = 0x05;
        private Int32 _zoomPosition;

        protected override UInt16 Length
        {
            get { return 2; }
        }

        protected override UInt16 Command
        {
            get { return 0x1b0; }
        }

        protected override Byte Subcode
        {
            get { return 0x80; }
        }

        public void SetZoomPosition(Int32 position)
        {
            // One is added to the position, so position 9 is sent as "0a".
            _zoomPosition = position + 1;
        }

        public override String ToHexString()
        {
            var b = base.ToHexString();
            // The x2 format pads to at least two digits only, so a stored value above 0xff writes
            // more than two digits.
            b += String.Format("{0:x2}{1:x2}{2:x2}", PositionPrefixHigh, PositionPrefixLow, _zoomPosition);
            return b;
        }
    }
