/*
 * Handles the "execute" request, which runs a PTZ or camera-feature command on a real-time camera
 * channel chosen by the "action" parameter. HandleRequest looks up the channel and stores it in a
 * field that ExecuteCommand and GetMoveToCommand use later, so it must run before either. Each
 * action reads numeric arguments from the "x", "y" and "z" parameters and builds one command;
 * "degreesmove2" instead converts a joystick point into frame pixels and sends a move followed by
 * a zoom. Only "getposition" writes a JSON body with the device's pan, tilt and zoom; unknown
 * actions and out-of-range arguments raise ChannelUnavailableException.
 */
using System.Net;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Commands;
using Gardalor.IpDevices.Commands.PTZ;
using Gardalor.IpDevices.Commands.PTZ.Feature;
using Gardalor.IpDevices.Commands.PTZ.Iris;
using Gardalor.IpDevices.Commands.PTZ.Position;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.NonSaveableEvents.ClientServer;

using Point = System.Windows.Point;

[RawRequestProcessorRegInfo(RequestName = "execute", NeedAuth = false, RequestProcessorType = typeof(PtzExecuteProcessor))]
class PtzExecuteProcessor : DortevikRequestProcessorBase
{
    const string _x = "x";
    const string _y = "y";
    const string _z = "z";

    private readonly Gardalor.RealTimeFrameProviding.IRtChannelsProvider _rtChannelsProvider;

    /// <summary>
    /// Set per request in HandleRequest; null until then.
    /// </summary>
    private Gardalor.RealTimeFrameProviding.RealTimeCameraChannel _rtChannel;

    public PtzExecuteProcessor(Gardalor.RealTimeFrameProviding.IRtChannelsProvider rtChannelsProvider,
        IServerSettingsCache serverSettingsCache,
        ILicenseParametersReader licenseParametersReader) : base(serverSettingsCache, licenseParametersReader)
    {
        _rtChannelsProvider = rtChannelsProvider;
    }

    protected override void HandleRequest()
    {
        var cameraId = ReadCameraId();

        _rtChannel = _rtChannelsProvider.GetRealTimeCameraChannel(cameraId);

        if(_rtChannel == null)
        {
            throw new ChannelUnavailableException($"Couldn't find channel with ID: {cameraId}");
        }

        var action = ReadStringParameter("action");

        PtzCommand command;

        // Two commands go out in order: the move to the point from x and y, then a zoom driven by
        // z.
        if(action == "degreesmove2")
        {
            MoveToPtzCommand moveToCommand = GetMoveToCommand();
            ExecuteCommand(moveToCommand);
            ZoomPtzCommand zoomPtzCommand = GetZoomCommand();
            ExecuteCommand(zoomPtzCommand);
        }
        else
        {
            command = GetDefaultCommand(action);
            ExecuteCommand(command);
        }
    }

    private PtzCommand GetDefaultCommand(string action)
    {
        switch (action)
        {
            case "getposition": return new GetAbsolutePositionPtzCommand();
            case "setposition": return CreateAbsoluteMoveCommand();
            case "degreesmove": return GetDegressMoveCommand();
            case "focus": return GetFocusCommand();
            case "iris": return GetIrisCommand();
            case "backlight": return GetBackLightCommand();
            case "switch_day_night": return GetSwitchDayNightCommand();
            case "switch_color": return GetSwitchColorCommand();
            default: throw new ChannelUnavailableException(string.Format("Unknown PTZ command: {0}", action));
        }
    }

    private void ExecuteCommand(PtzCommand command)
    {
        // Only this command waits for a device reply; if the reply is null a JSON error is sent
        // instead.
        if (command is GetAbsolutePositionPtzCommand)
        {
            var ptzCommandResult = _rtChannel.ExecutePtzCommandAndGetResponseEventOrNull<CameraAbsolutePositionPtzEvent>(command);

            if (ptzCommandResult == null)
            {
                throw new ChannelUnavailableException("Couldn't to get the device position");
            }

            var result = new Point3D
            {
                X = ptzCommandResult.AbsoluteCameraPosition.PanAbsolutePositionInDegrees,
                Y = ptzCommandResult.AbsoluteCameraPosition.TiltAbsolutePositionInDegrees,
                Z = ptzCommandResult.AbsoluteCameraPosition.ZoomAbsoluteFactor
            };

            SendResponse(result, HttpStatusCode.OK);
        }
        else
        {
            // Other commands are executed without a response body being written by this processor.
            _rtChannel.ExecCommand(command, true);
        }
    }

    private PtzCommand GetIrisCommand()
    {
        // The cast truncates toward zero, so z=0.9 becomes 0 and selects auto iris, and z=-1.5
        // becomes -1.
        var irisParameter = (int)GetDoubleParamValue(_z);

        switch (irisParameter)
        {
            case 1: return new ChangeIrisPtzCommand(10);
            case 0: return new SetAutoIrisPtzCommand();
            case -1: return new ChangeIrisPtzCommand(-10);
            default: throw new ChannelUnavailableException($"Invalid value of the argument of iris command: {irisParameter}");
        }
    }

    private PtzCommand GetDegressMoveCommand()
    {
        // Fractional degrees are dropped; x=12.7 is sent as 12.
        var xParameter = (int)GetDoubleParamValue(_x);
        var yParameter = (int)GetDoubleParamValue(_y);
        var zParameter = (int)GetDoubleParamValue(_z);

        return new SetRelativePositionPtzCommand(xParameter, yParameter, zParameter);
    }

    public SetAbsolutePositionPtzCommand CreateAbsoluteMoveCommand()
    {
        var xParameter = (int)GetDoubleParamValue(_x);
        var yParameter = (int)GetDoubleParamValue(_y);
        var zParameter = (int)GetDoubleParamValue(_z);

        return new SetAbsolutePositionPtzCommand(xParameter, yParameter, zParameter);
    }

    private PtzCommand GetBackLightCommand()
    {
        var parameter = (int)GetDoubleParamValue(_z);

        if (parameter == 1)
        {
            return new BackLightModePtzCommand(true);
        }

        if (parameter == -1)
        {
            return new BackLightModePtzCommand(false);
        }

        throw new ChannelUnavailableException(string.Format("Invalid value of the argument of night mode command: {0}", parameter));
    }

    private PtzCommand GetSwitchColorCommand()
    {
        var parameter = (int)GetDoubleParamValue(_z);

        if (parameter == 1)
        {
            return new BlackAndWhiteModePtzCommand(true);
        }

        if (parameter == -1)
        {
            return new BlackAndWhiteModePtzCommand(false);
        }

        throw new ChannelUnavailableException($"Invalid value of the argument of black and light command: {parameter}");
    }
    
    private ZoomPtzCommand GetZoomCommand()
    {
        var parameter = (int)GetDoubleParamValue(_z);

        // Only -1 and 1 start a zoom at speed -10 or 10; any other z, including 2, gives speed 0.
        var speed = parameter == -1 ? -10 : parameter == 1 ? 10 : 0;

        return new ZoomPtzCommand(speed);
    }

    private MoveToPtzCommand GetMoveToCommand()
    {
        // Kept as doubles here because the converter works on fractional joystick positions.
        var xParameter = GetDoubleParamValue(_x);
        var yParameter = GetDoubleParamValue(_y);

        var point = new Point(xParameter, yParameter);

        var streamStatistics = _rtChannel.GetStreamsStatistics();

        // Sub-streams A, B and C are tried in that order, then motion detection; the first one
        // with statistics is used for the resolution.
        if (!streamStatistics.TryGetStreamStatistics(ChannelStreamTypes.SubStreamA, out var statistic)
            && !streamStatistics.TryGetStreamStatistics(ChannelStreamTypes.SubStreamB, out statistic)
            && !streamStatistics.TryGetStreamStatistics(ChannelStreamTypes.SubStreamC, out statistic)
            && !streamStatistics.TryGetStreamStatistics(ChannelStreamTypes.MotionDetection, out statistic))
        {
            throw new ChannelUnavailableException("Couldn't to get stream statisctic collector");
        }

        if (!statistic.TryGetStreamSize(out var streamSize))
        {
            throw new ChannelUnavailableException("Couldn't to get stream resolution for converting center");
        }

        // The command gets the same size the point was scaled to, so the pixel coordinates match
        // that stream.
        var windowSize = new System.Windows.Size(streamSize.Size.Width, streamSize.Size.Height);
        var streamType = statistic.StreamType.ToStreamType();

        // For example x=-7, y=7 on a 640x480 sub-stream gives pixel (0,0), the top-left corner.
        var coords = PtzCoordinateConverter.ConvertCenter(point, windowSize);

        var moveToCommand = new MoveToPtzCommand(streamType, coords, windowSize);

        return moveToCommand;
    }

    private PtzCommand GetSwitchDayNightCommand()
    {
        var parameter = (int)GetDoubleParamValue(_z);

        if (parameter == 1)
        {
            return new SwitchInfraredLightPtzCommandWithSettingState(true);
        }

        if (parameter == -1)
        {
            return new SwitchInfraredLightPtzCommandWithSettingState(false);
        }

        throw new ChannelUnavailableException($"Invalid value of the argument of switch infrared light command: {parameter}");
    }

    private PtzCommand GetFocusCommand()
    {
        // Accepts 1 and -1 as focus steps of 10 and -10, 0 as auto focus; any other truncated
        // value is rejected.
        var parameter = (int)GetDoubleParamValue(_z);

        if(parameter == 1)
        {
            return new ChangeFocusPtzCommand(10);
        }
        
        if(parameter == -1)
        {
            return new ChangeFocusPtzCommand(-10);
        }

        if(parameter == 0)
        {
            return new SetAutoFoucsPtzCommand();
        }

        throw new ChannelUnavailableException($"Invalid value of the argument of focus command: {parameter}");
    }
}
