/*
 * Sends PTZ commands to the camera as HTTP GET requests with form-style queries. Movement, zoom,
 * focus and stop all fill the commandBuffer template with a numeric command code and send it to
 * PtzEndpoint. Presets use a separate path and query. Every request goes through
 * PerformPtzCommand, which builds it from the stored connection parameters. InitializeCapabilities
 * advertises the eight move directions and zoom and focus support.
 */
using Gardalor.RealTimeFrameProviding;
using System.Net;

class PtzController3 : PtzDeviceBase
{
	private const string PtzPath = "/form/PTZSet";
    private const string PresetPath = "/form/presetSet";

    /// <summary>
    /// Shared by every pan, tilt, zoom, focus and stop command; focus and zoom speeds are always
    /// sent as 0.
    /// </summary>
    private const string commandBuffer = "command={0}&panSpeed={1}&tiltSpeed={2}&focusSpeed=0&zoomSpeed=0";
	private const string PresetQuery = "flag=4&existFlag=1&presetNum={0}";
			
	private const int MinSpeed = 1;
    private const int MaxSpeed = 8;
    private readonly ConnectionParameters _conParams;
    public PtzController3(ConnectionParameters conParams)
        : base(conParams)
    {
        _conParams = conParams;
    }
    /// <summary>
    /// Virtual so a subclass can redirect move, zoom, focus and stop requests; preset requests
    /// always use PresetPath.
    /// </summary>
    public virtual string PtzEndpoint 
    { 
        get { return PtzPath; }
    }

    public override void InitializeCapabilities()
    {
        CameraParameters.SupportedContiniousMoveDirections = (Gardalor.IpDevices.PTZ.PanTiltDirection)
                                                             (Gardalor.IpDevices.PTZ.PanTiltDirection.Up |
                                                              Gardalor.IpDevices.PTZ.PanTiltDirection.Down |
                                                              Gardalor.IpDevices.PTZ.PanTiltDirection.Left |
                                                              Gardalor.IpDevices.PTZ.PanTiltDirection.Right |
                                                              Gardalor.IpDevices.PTZ.PanTiltDirection.RightDown |
                                                              Gardalor.IpDevices.PTZ.PanTiltDirection.LeftDown |
                                                              Gardalor.IpDevices.PTZ.PanTiltDirection.LeftUp |
                                                              Gardalor.IpDevices.PTZ.PanTiltDirection.RightUp);
        // One chained assignment sets all four zoom and focus flags to true.
        CameraParameters.ZoomSupports =
            CameraParameters.ContiniousZoomSupports =
                CameraParameters.ManualFocusSupports =
                    CameraParameters.ContiniousFocusSupports = true;
    }

    
    public override void ContiniousMove(int panSpeed, int tiltSpeed)
    {
        // Stays 0 when the resolved direction matches none of the eight cases, which is the same
        // code Stop sends.
        int cameraCommand = 0;
        var moveDirection = DirectionResolver.GetDirection(panSpeed, tiltSpeed);

        // Directions are compared for equality, so a diagonal matches only its exact two-flag
        // combination; Down|Right maps to 6 and Down|Left to 5.
        if (moveDirection == Basic.Device.Ptz.PtzMoveDirection.Right)
            cameraCommand = 1;
        else if (moveDirection == Basic.Device.Ptz.PtzMoveDirection.Left)
            cameraCommand = 2;
        else if (moveDirection == Basic.Device.Ptz.PtzMoveDirection.Down)
            cameraCommand = 3;
        else if (moveDirection == Basic.Device.Ptz.PtzMoveDirection.Up)
            cameraCommand = 4;
        else if (moveDirection == (Basic.Device.Ptz.PtzMoveDirection.Down | Basic.Device.Ptz.PtzMoveDirection.Right))
            cameraCommand = 6;
        else if (moveDirection == (Basic.Device.Ptz.PtzMoveDirection.Down | Basic.Device.Ptz.PtzMoveDirection.Left))
            cameraCommand = 5;
        else if (moveDirection == (Basic.Device.Ptz.PtzMoveDirection.Up | Basic.Device.Ptz.PtzMoveDirection.Right))
            cameraCommand = 7;
        else if (moveDirection == (Basic.Device.Ptz.PtzMoveDirection.Up | Basic.Device.Ptz.PtzMoveDirection.Left))
            cameraCommand = 8;

        // Both speeds pass through Verify with the 1 to 8 bounds before being placed in the query.
        int verifiedspeed = Verify(panSpeed, MinSpeed, MaxSpeed, false);
        int verifiedtiltSpeed = Verify(tiltSpeed, MinSpeed, MaxSpeed, false);

        string str = string.Format(commandBuffer, cameraCommand, verifiedspeed, verifiedtiltSpeed);
        PerformPtzCommand(PtzEndpoint, str);
    }

    public override void ContiniousZoomIn(int speed)
    {
        const int cameraCommand = 13;
        // Produces "command=13&panSpeed=0&tiltSpeed=0&focusSpeed=0&zoomSpeed=0".
        string str = string.Format(commandBuffer, cameraCommand, 0, 0);
        PerformPtzCommand(PtzEndpoint, str);
    }

    public override void ContiniousZoomOut(int speed)
    {
        const int cameraCommand = 14;
        string str = string.Format(commandBuffer, cameraCommand, 0, 0);
        PerformPtzCommand(PtzEndpoint, str);
    }

    public override void ContiniousFocusFar(int speed)
    {
        const int cameraCommand = 12;
        string str = string.Format(commandBuffer, cameraCommand, 0, 0);
        PerformPtzCommand(PtzEndpoint, str);
    }

    public override void ContiniousFocusNear(int speed)
    {
        const int cameraCommand = 11;
        string str = string.Format(commandBuffer, cameraCommand, 0, 0);
        PerformPtzCommand(PtzEndpoint, str);
    }

    public override void Stop()
    {
        const int cameraCommand = 0;
        string str = string.Format(commandBuffer, cameraCommand, 0, 0);
        PerformPtzCommand(PtzEndpoint, str);
    }

    public override string[] GetPresetsNames()
    {
        // Runs discovery with 20 before returning the base class's presetNames.
        DiscoverPresets(20);
        return presetNames;
    }
    public override void SetPresetPosition(int position)
    {
        // Position 3 gives "flag=4&existFlag=1&presetNum=3", sent to PresetPath.
        string str = string.Format(PresetQuery, position);
        PerformPtzCommand(PresetPath, str);
    }

	
	/// <summary>
	/// Wraps the path in a PsiaRequest and the query in a QueryParameter, then sends a GET request
	/// through HttpTransport; any result of SendCommand is not used.
	/// </summary>
	private void PerformPtzCommand(string middlePath, string query)
	{
		var uriBuilder = new PsiaRequest(_conParams, middlePath);

		var parameter = new QueryParameter(query);
		WebRequest request = WebRequestFactory.CreateGetWebWebRequest(uriBuilder);
		
		HttpTransport.SendCommand(request, parameter, null, null);
	}
}
