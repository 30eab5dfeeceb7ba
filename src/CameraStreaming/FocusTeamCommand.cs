/*
 * Builds the Bicom focus command from a fixed command number, destination and channel, plus a
 * payload of one zero byte followed by the focus bits. SetFocusTeam passes bit 0 for near or bit 1
 * for far to BitHelper.SetBit, starting from the current bits. ResetFocusState zeroes the bits,
 * and BoschFrameProvider resets and then sends the command to stop focusing.
 */
using System;
using System.Net;
using Basic.Collections;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Video;
using Basic.Device.Alarm;
using StreamHelpers;
using Basic.Device.Primary;
using System.Windows;
using Basic.Device.Zoom;
using Basic.Device.Ptz;
using Basic.Device.Ptz.Enums;
using Basic.Device.Video.Decoding;
using Basic.Device.Analysts;
using Basic.Infrastructure.Serialization.Device;
using Basic.Parsing.StreamReaderProviding;
using Basic.Device.Motion;
using Basic.Parsing.TransportLevel.Pattern;

using MideDor.DevCon.Bosch.RemoteControlProtocol;
using WebRequest = System.Net.WebRequest;
using Basic.Device.Sidebyside;

namespace CameraStreaming
{
    internal class FocusTeamCommand : BicomCommand
    {
        private byte _focusBits;
        protected override ushort CommandNumber()
        {
            return 4;
        }
        protected override ushort Destination
        {
            get
            {
                return 0x1f0;
            }
        }
        protected override byte Channel()
        {
            return 0x82;
        }
        public override string ToString()
        {
            // Appends the payload as two lowercase two-digit hex pairs, so focus bits of 2 give
            // "0002".
            return base.ToString() + string.Format("{0:x2}{1:x2}", (byte)0, _focusBits);
        }
        public void SetFocusTeam(PtzAction action)
        {
            // Any action other than FocusNear or FocusFar throws NotSupportedException and leaves
            // the bits unchanged.
            if(action==PtzAction.FocusNear)
            {
                _focusBits = (byte)BitHelper.SetBit((int)_focusBits, 0);
            }
            else if(action==PtzAction.FocusFar)
            {
                _focusBits = (byte)BitHelper.SetBit((int)_focusBits, 1);
            }
            else
            {
                throw new System.NotSupportedException( string.Format( "Bosch: Unknown Focus team: {0}" , action ) );
            }
        }
        public void ResetFocusState()
        {
            _focusBits = 0;
        }
    }
}
