/*
 * Provides the shared encoding for continuous pan, tilt and zoom moves. Each message is the Bosch
 * header followed by three bytes for pan, tilt and zoom, each with a direction flag placed at bit
 * 7 and a scaled speed ORed beneath it. Each subclass sets only its own codes, so a pan-tilt
 * message sends a zoom byte of zero and a zoom message sends zero pan and tilt bytes. Speeds are
 * converted lazily through a PtzAxisRange built from the subclass's speed limits.
 */
using System;
using Basic.Device.Ptz;
using MideDor.DevCon.Bosch.RemoteControlProtocol;
using Gardalor.RealTimeFrameProviding;

abstract class PtzMotionCommand : BoschCommand, IStopCommand
{
    protected const int DefaultPanCode = 0;
    protected const int DefaultTiltCode = 0;

    protected byte panCode;
    protected byte tiltCode;
    protected byte zoomCode;

    private PtzAxisRange _speedConverter;


    protected abstract int MinSpeed { get; }
    protected abstract int MaxSpeed { get; }

    public abstract void SetStopData();


    protected override ushort MessageType
    {
        get
        {
            return 6;
        }
    }
    protected override ushort ObjectId
    {
        get
        {
            return 272;
        }
    }
    protected override byte SourceId
    {
        get
        {
            return 133;
        }
    }


    public void InitializeSpeedCurve()
    {
        // The converter is built from the fixed 100 and 1 together with the subclass's MaxSpeed
        // and MinSpeed, so each subclass gets its own curve.
        _speedConverter = new PtzAxisRange(100.00, 1.00, MaxSpeed, MinSpeed);
    }


    public override string BuildCommandString()
    {
        string res = base.BuildCommandString();
        res += String.Format("{0:x2}", panCode);
        res += String.Format("{0:x2}", tiltCode);
        res += String.Format("{0:x2}", zoomCode);
        return res;
    }

    protected byte ScaleSpeed(int speed)
    {
        // The curve is built on first use, and calling InitializeSpeedCurve directly replaces it.
        if (_speedConverter == null)
            InitializeSpeedCurve();
        // Math.Round rounds halves to even, so a converted 2.5 becomes 2 and 3.5 becomes 4 before
        // the cast to byte.
        return (byte)Math.Round(_speedConverter.GetPhysicalParameter(speed));
    }

    protected byte GetDataByte(int firstBit, byte secondByte)
    {
        byte res = 0x00;

        res = (byte)BitOps.AddByteAsBits(res, 7, firstBit);
        // The speed is ORed in unchanged, so it must stay below 128 to leave bit 7 for the
        // direction flag.
        res = (byte)(res | secondByte);

        return res;
    }
}


class PtzPanTiltCommand : PtzMotionCommand
{
    private int _panRight;
    private int _tiltUp;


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
            return 15;
        }
    }


    public void SetMoveDirection(int panSpeed, int tiltSpeed)
    {
        PtzMoveDirection direction = DirectionResolver.GetMoveDirection(panSpeed, tiltSpeed);
        _panRight = direction.HasFlag(PtzMoveDirection.Right) ? 1 : 0;
        _tiltUp = direction.HasFlag(PtzMoveDirection.Up) ? 1 : 0;

        // A zero speed skips scaling and sends 0. Otherwise only the magnitude is scaled, because
        // the sign is already held in the direction flags, so -50 and 50 scale alike.
        byte panBytesVal = panSpeed == 0 ? (byte)0 : ScaleSpeed(Math.Abs(panSpeed));
        byte tiltBytesVal = tiltSpeed == 0 ? (byte)0 : ScaleSpeed(Math.Abs(tiltSpeed));

        panCode = GetDataByte(_panRight, panBytesVal);
        tiltCode = GetDataByte(_tiltUp, tiltBytesVal);
    }

    public override void SetStopData()
    {
        _panRight = 0;
        _tiltUp = 0;

        // Direction and speed are reset to zero on both axes.
        panCode = GetDataByte(_panRight, 0);
        tiltCode = GetDataByte(_tiltUp, 0);
    }
}
