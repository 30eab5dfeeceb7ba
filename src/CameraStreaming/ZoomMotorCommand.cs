/*
 * Defines a Bicom command with number 6 and destination 275 on channel 1. It differs from
 * PanTiltCommand only in channel, and it is sent only as a read query in MoveRelative.
 */
using MideDor.DevCon.Bosch.RemoteControlProtocol;
using Basic.Collections;

namespace CameraStreaming
{
    internal class ZoomMotorCommand : BicomCommand
    {
        protected override ushort CommandNumber()
        {
            return 6;
        }
        protected override ushort Destination
        {
            get
            {
                return 275;
            }
        }
        protected override byte Channel()
        {
            return 1;
        }
    }
}
