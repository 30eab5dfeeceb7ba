/*
 * Controls an iCAM camera's pan, tilt, focus, zoom and presets through HTTP GET requests to
 * /vb.htm carrying control, speed and point values. Moves choose a control code from the resolved
 * direction. Every speed is taken as an absolute value, run through SpeedMapper and rounded to an
 * integer. Stop sends control 0, and SetPresetPosition and GetPresetsNames both treat preset
 * indices as zero-based.
 */
using System;
using Basic.Device.Ptz.Enums;
using Basic.Device.Streaming;
using System.ServiceModel;

using Gardalor;
using Gardalor.Config;

internal class IcamPtzController : PtzControllerBase
{
    /// <summary>
    /// These give 63 and 1: presets are numbered 1 to 64 and stored at indices 0 to 63.
    /// </summary>
    private const int LastPresetIndex = 64 - 1;
    private const int FirstPresetNumber = 64 - 63;
    private readonly RangeMapper SpeedMapper = new RangeMapper(100, 0, 21, 1);

    public IcamPtzController(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
        : base(conParams)
    {

    }

    public override void InitializeCapabilities()
    {
        // Only focus and zoom flags are set here.
        PtzCapabilities.ContiniousFocusSupports = PtzCapabilities.ManualFocusSupports = true;
        PtzCapabilities.ZoomSupports = PtzCapabilities.ContiniousZoomSupports = true;
    }

    protected override void MoveByOffset(int horizontalSpeed, int verticalSpeed)
    {
        PtzMoveDirection direction;
        int horizontalValue;
        int verticalValue;
        int speedValue;

        direction = MoveDirectionResolver.Resolve(horizontalSpeed, verticalSpeed);
        // Each axis is mapped separately, and the sign is dropped because the direction already
        // carries it.
        horizontalValue = (int)Math.Round(SpeedMapper.Map(Math.Abs(horizontalSpeed)));
        verticalValue = (int)Math.Round(SpeedMapper.Map(Math.Abs(verticalSpeed)));
        speedValue = 0;

        // This stays 0 when the direction is none of the eight. The request then carries
        // control=0, the code Stop uses, along with the larger mapped speed.
        int controlCode = 0;
        if (direction == PtzMoveDirection.Up)
        {
            controlCode = 1;
            speedValue = verticalValue;
        }
        else if(direction == PtzMoveDirection.Down)
        {
            controlCode = 2;
            speedValue = verticalValue;
        }
        else if (direction == PtzMoveDirection.Left)
        {
            controlCode = 3;
            speedValue = horizontalValue;
        }
        else if (direction == PtzMoveDirection.Right)
        {
            controlCode = 4;
            speedValue = horizontalValue;
        }
        else
        {
            // Diagonals send the larger of the two mapped speeds, because the command carries only
            // one speed.
            speedValue = Math.Max(horizontalValue, verticalValue);

            if (direction == PtzMoveDirection.Left_Up)
            {
                controlCode = 5;
            }
            else if (direction == PtzMoveDirection.Right_Up)
            {
                controlCode = 6;
            }
            else if (direction == PtzMoveDirection.Left_Down)
            {
                controlCode = 7;
            }
            else if (direction == PtzMoveDirection.Right_Down)
            {
                controlCode = 8;
            }
        }

        CgiRequestExecutor.ExecuteGetRequest<CgiCommandExecutor>(HttpHelper, base.ConParams, string.Format("/vb.htm?control={0}&speed={1}&point=0", controlCode, speedValue));
    }

    public override void Stop()
    {
        CgiRequestExecutor.ExecuteGetRequest<CgiCommandExecutor>(HttpHelper, base.ConParams, "/vb.htm?control=0&speed=0&point=0");
    }

    public override void SetPresetPosition(int presetNumber)
    {
        // The point sent is presetNumber + 1, so index 0 recalls preset 1, which matches the name
        // GetPresetsNames puts at index 0.
        CgiRequestExecutor.ExecuteGetRequest<CgiCommandExecutor>(HttpHelper, base.ConParams, string.Format("/vb.htm?control=15&speed=34&point={0}", presetNumber + 1));
    }


    public override string[] GetPresetsNames()
    {
        // The array has 64 slots. The loop writes "Preset 1" at index 0 through "Preset 64" at
        // index 63, filling every slot.
        string[] returnValue = new string[LastPresetIndex + 1];

        for (int i = FirstPresetNumber; i <= 64; i++)
        {
            returnValue[i - 1] = "Preset " + i;
        }

        return returnValue;
    }




    protected override void ContiniousFocusNear(int speed)
    {
        int mappedSpeed;
        mappedSpeed = (int)Math.Round(SpeedMapper.Map(Math.Abs(speed)));

        // Focus near and far use controls 9 and 10, and zoom tele and wide use 11 and 12; a
        // negative speed maps the same as a positive one.
        CgiRequestExecutor.ExecuteGetRequest<CgiCommandExecutor>(HttpHelper, base.ConParams, string.Format("/vb.htm?control=9&speed={0}&point=0", mappedSpeed));

    }

    protected override void ContiniousFocusFar(int speed)
    {
        int mappedSpeed;
        mappedSpeed = (int)Math.Round(SpeedMapper.Map(Math.Abs(speed)));
        CgiRequestExecutor.ExecuteGetRequest<CgiCommandExecutor>(HttpHelper, base.ConParams, string.Format("/vb.htm?control=10&speed={0}&point=0", mappedSpeed));
    }


    protected override void ContiniousZoomTele(int speed)
    {
        int mappedSpeed;
        mappedSpeed = (int)Math.Round(SpeedMapper.Map(Math.Abs(speed)));
        CgiRequestExecutor.ExecuteGetRequest<CgiCommandExecutor>(HttpHelper, base.ConParams, string.Format("/vb.htm?control=11&speed={0}&point=0", mappedSpeed));
    }

    protected override void ContiniousZoomWide(int speed)
    {
        int mappedSpeed;
        mappedSpeed = (int)Math.Round(SpeedMapper.Map(Math.Abs(speed)));
        CgiRequestExecutor.ExecuteGetRequest<CgiCommandExecutor>(HttpHelper, base.ConParams, string.Format("/vb.htm?control=12&speed={0}&point=0", mappedSpeed));
    }
}
