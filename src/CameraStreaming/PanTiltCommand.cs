/*
 * Defines a Bicom command with number 6 and destination 275 on channel 11. BoschFrameProvider
 * sends it only as a read query through ReadValue.
 */
using Basic.Collections;
using MideDor.DevCon.Bosch.RemoteControlProtocol;

namespace CameraStreaming
{
    internal class PanTiltCommand : BicomCommand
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
            return 11;
        }
    }
}
