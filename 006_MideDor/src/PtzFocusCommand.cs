/*
 * Builds the focus-far, focus-near and focus-stop message: the common Bosch header, a fixed zero
 * byte, and a byte whose low two bits carry the direction. SetFocusCommand picks the bits, and
 * SetStopData clears them when PtzExecutor.Stop resends this object.
 */
using System;
using MideDor.DevCon.Bosch.RemoteControlProtocol;
using Basic.Device.Ptz;

class PtzFocusCommand : BoschCommand, IStopCommand
{
    private const byte ResetFocusBitMask = 0;

    private byte _focusDirStop;


    protected override ushort MessageType
    {
        get
        {
            return 4;
        }
    }
    protected override ushort ObjectId
    {
        get
        {
            return 496;
        }
    }
    protected override byte SourceId
    {
        get
        {
            return 130;
        }
    }


    public void SetFocusCommand(PtzAction action)
    {
        switch (action)
        {
            case PtzAction.FocusFar:
                // Far clears bit 0 before setting bit 1, and Near does the reverse, so switching
                // direction does not leave the earlier direction bit set.
                _focusDirStop = (byte)BitOps.ClearBit(_focusDirStop, 0);
                _focusDirStop = (byte)BitOps.SetBit(_focusDirStop, 1);
                break;
            case PtzAction.FocusNear:
                _focusDirStop = (byte)BitOps.ClearBit(_focusDirStop, 1);
                _focusDirStop = (byte)BitOps.SetBit(_focusDirStop, 0);
                break;
            default:
                throw new NotSupportedException(String.Format("Bosch: неизвестная команда Focus: {0}", action));
        }
    }


    public override string BuildCommandString()
    {
        string res = base.BuildCommandString();
        res += String.Format("{0:x2}", ResetFocusBitMask); // это всегда 0
        // Each byte is written as two lowercase hex digits, so the payload adds four characters to
        // the header.
        res += String.Format("{0:x2}", _focusDirStop);
        return res;
    }

    public void SetStopData()
    {
        _focusDirStop = (byte)BitOps.ClearBit(_focusDirStop, 0);
        _focusDirStop = (byte)BitOps.ClearBit(_focusDirStop, 1);
    }
}
