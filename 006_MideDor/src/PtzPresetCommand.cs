/*
 * Builds a preset-recall message: the common Bosch header, a fixed 0705 pair, and the preset
 * number in hex.
 */
using System;
using MideDor.DevCon.Bosch.RemoteControlProtocol;

class PtzPresetCommand : BoschCommand
{
    private int _presetPosition;


    protected override ushort MessageType
    {
        get
        {
            return 2;
        }
    }
    protected override ushort ObjectId
    {
        get
        {
            return 432;
        }
    }
    protected override byte SourceId
    {
        get
        {
            return 128;
        }
    }


    public void SetPresetNumber(int presetPosition)
    {
        // Callers count presets from zero and the device counts from one, so preset 0 is stored as
        // 1.
        _presetPosition = presetPosition + 1;
    }


    public override string BuildCommandString()
    {
        string res = base.BuildCommandString();
        // Preset 19 is stored as 20 and appended as "14". The x2 format only pads, so a stored
        // value above 255 adds three digits.
        res += String.Format("0705{0:x2}", _presetPosition);
        return res;
    }
}
