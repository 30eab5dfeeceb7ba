/*
 * Fixed command with no payload: length 6, command 0x113, subcode 0x01.
 */
using System;

 
 internal class ZoomStopCommand : BoschCommand
    {
        protected override UInt16 Length
        {
            get { return 0x6; }
        }

        protected override UInt16 Command
        {
            get { return 0x113; }
        }

        protected override Byte Subcode
        {
            get { return 0x1; }
        }
    }
