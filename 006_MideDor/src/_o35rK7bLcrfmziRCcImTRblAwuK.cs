/*
 * Defines the header that starts every Bosch command string, plus the zoom command built on the
 * motion base. The header is "0x" followed by the fixed command class and the subclass's
 * MessageType, ObjectId and SourceId in fixed-width lowercase hex. Subclasses append their payload
 * after it.
 */
using System;
using MideDor.DevCon.Bosch.RemoteControlProtocol;
using Basic.Device.Ptz;

abstract class BoschCommand
{
    private readonly byte _commandClass;


    protected abstract ushort MessageType { get; }
    protected abstract ushort ObjectId { get; }
    protected abstract byte SourceId { get; }


    protected BoschCommand()
    {
        _commandClass = 128;
    }


    /// <summary>
    /// For PtzPresetCommand, the values 128, 2, 432 and 128 become "80", "0002", "01b0" and "80",
    /// giving "0x80000201b080" before the preset bytes.
    /// </summary>
    public virtual string BuildCommandString()
    {
        string res = "0x";
        res += String.Format("{0:x2}", _commandClass);
        res += String.Format("{0:x4}", MessageType);
        res += String.Format("{0:x4}", ObjectId);
        res += String.Format("{0:x2}", SourceId);
        return res;
    }
}

class PtzZoomCommand : PtzMotionCommand
{
    private int _flag;


    protected override int MinSpeed
    {
        get
        {
            return 1;
        }
    }
    protected override int MaxSpeed
    {
        get
        {
            return 7;
        }
    }


    public void SetZoomAction(PtzAction action, int speed)
    {
        switch (action)
        {
            case PtzAction.ZoomIn:
                _flag = 1;
                break;
            case PtzAction.ZoomOut:
                _flag = 0;
                break;
            default:
                throw new NotSupportedException(String.Format("Bosch: неизвестная команда Zoom: {0}", action));
        }

        // Unlike pan and tilt, a zero speed is not special-cased here and is passed through the
        // speed curve.
        byte speedVal = ScaleSpeed(speed);

        zoomCode = GetDataByte(_flag, speedVal);
    }

    public override void SetStopData()
    {
        // Stop uses the same flag value as zoom out, with speed 0.
        _flag = 0;
        zoomCode = GetDataByte(_flag, 0);
    }
}
