/*
 * Drives a Bosch PTZ camera by wrapping Bicom commands in RCP write requests and sending them with
 * the base class's HTTP helper. InitializeDevices creates every command object and reads the tilt
 * limit and a pan-tilt value once, so it must run before any move, zoom, focus or preset call,
 * which would otherwise reach null fields. Continuous moves, zoom and focus each configure a
 * shared command object and send it. Point and area moves read the current positions, compute new
 * pan and tilt with PtzGeometry, and send pan, tilt and zoom as three separate commands. Errors
 * are detected by looking for "<err>" in the response text.
 */
using System;
using Basic.Device.Misc;
using Basic.Collections;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Zoom;
using Basic.Device.Ptz;
using Basic.Device.Ptz.Enums;
using System.Xml.Linq;
using System.Linq;
using System.Globalization;
using Basic.Device.Alarm;
using System.Drawing;
using StreamHelpers;
using Basic.Device.Video.Decoding;
using Basic.Device.Video;
using Basic.Device.Primary;
using Basic.Device.Analysts;
using Basic.Infrastructure.Serialization.Device;
using Basic.Device.Motion;
using Basic.Parsing.StreamReaderProviding;
using MideDor.DevCon.Bosch.RemoteControlProtocol;
using Basic.Device.Sidebyside;

namespace CameraStreaming
{
    internal class BoschFrameProvider : PtzControllerBase
    {
        private PtzMotionCommand _motionCommand;
        private FocusTeamCommand _focusCommand;
        private PresetCommand _presetCommand;
        private FallbackPresetCommand _fallbackPresetCommand;
        private PanPositionQuery _panQuery;
        private ZoomMotorCommand _zoomMotorCommand;
        private ZoomPositionQuery _zoomQuery;
        private PanMoveCommand _panMoveCommand;
        private TiltMoveCommand _tiltMoveCommand;
        private TiltLimitQuery _tiltLimitQuery;
        private PanTiltCommand _panTiltCommand;
        private ZoomMoveCommand _zoomMoveCommand;
        private ushort _tiltLimit;
        private ushort _panTiltValue;
        public BoschFrameProvider(ConnectionParameters connectionParameters) : base(connectionParameters)
        {
        }
        public override void InitializeDevices()
        {
            base.SetMaxSpeed(30);
            _motionCommand = new PtzMotionCommand();
            _focusCommand = new FocusTeamCommand();
            _presetCommand = new PresetCommand();
            _fallbackPresetCommand = new FallbackPresetCommand();
            _panQuery = new PanPositionQuery();
            _zoomMotorCommand = new ZoomMotorCommand();
            _zoomQuery = new ZoomPositionQuery();
            _panMoveCommand = new PanMoveCommand();
            _tiltMoveCommand = new TiltMoveCommand();
            _tiltLimitQuery = new TiltLimitQuery();
            _panTiltCommand = new PanTiltCommand();
            _zoomMoveCommand = new ZoomMoveCommand();
            // ReadValue returns 0 when the device answers with an error, so either cached value
            // can be zero.
            _tiltLimit = ReadValue(_tiltLimitQuery);
            _panTiltValue = ReadValue(_panTiltCommand);
            Capabilities.ZoomSupports = true;
            Capabilities.ContiniousZoomSupports = true;
            Capabilities.ManualFocusSupports = true;
            Capabilities.ContiniousFocusSupports = true;
            Capabilities.MoveToSupports = true;
            Capabilities.AreaZoomSupports = true;
        }
        public override string[] GetCapabilities()
        {
            return Features;
        }
        public override void SetPresetPosition(int preset)
        {
            _presetCommand.SetPreset(preset);
            // The fallback command is sent with the same preset number only when the first preset
            // command reports an error.
            if(! SendCommand(_presetCommand).Contains("<err>"))
            {
                return;
            }
            _fallbackPresetCommand.SetPreset(preset);
            SendCommand(_fallbackPresetCommand);
        }
        public override void MoveToPoint(Point point, Size size)
        {
            // The pixel is mapped from the frame range onto -0.5..0.5 and negated before the
            // relative move, and zoom stays at the default factor of 1.
            double horizontal = - CoordinateMapper.Map( point.X , 0 , size.Width , -0.5 , 0.5 );
            double vertical = - CoordinateMapper.Map( point.Y , 0 , size.Height , -0.5 , 0.5 );
            MoveRelative(horizontal, vertical);
        }
        public override void ZoomToArea(Rectangle area, Size size)
        {
            double centerX = area.X+area.Width/2.0;
            double centerY = area.Y+area.Height/2.0;
            double horizontal = - CoordinateMapper.Map( centerX , 0 , size.Width , -0.5 , 0.5 );
            double vertical = - CoordinateMapper.Map( centerY , 0 , size.Height , -0.5 , 0.5 );
            // The zoom factor is the smaller of the two frame-to-area ratios, so the whole area
            // stays in view. For example, a 640x480 frame and a 160x160 area give ratios 4 and 3,
            // so the factor is 3.
            double widthRatio = ((double)size.Width/area.Width);
            double heightRatio = ((double)size.Height/area.Height);
            double zoomFactor = Math.Min(widthRatio,heightRatio);
            MoveRelative(horizontal, vertical, zoomFactor);
        }
        protected override void StartContinuousMove()
        {
            _motionCommand.StartMove();
            SendCommand(_motionCommand);
        }
        protected override void StopContinuousMove()
        {
            _motionCommand.StopMove();
            SendCommand(_motionCommand);
        }
        protected override void ResetFocusTeam()
        {
            _focusCommand.ResetFocusState();
            SendCommand(_focusCommand);
        }
        protected override void MoveToPosition(int pan, int tilt)
        {
            _motionCommand.SetMove(pan,tilt);
            SendCommand(_motionCommand);
        }
        protected override void ZoomIn(int speed)
        {
            _motionCommand.SetZoom(PtzAction.ZoomIn, speed);
            SendCommand(_motionCommand);
        }
        protected override void ZoomOut(int speed)
        {
            _motionCommand.SetZoom(PtzAction.ZoomOut, speed);
            SendCommand(_motionCommand);
        }
        protected override void EnableFocusTeam(int speed)
        {
            _focusCommand.SetFocusTeam( PtzAction.FocusFar );
            SendCommand( _focusCommand );
        }
        protected override void DisableFocusTeam(int speed)
        {
            _focusCommand.SetFocusTeam(PtzAction.FocusNear);
            SendCommand(_focusCommand);
        }
        private static string BuildBicomRequest(BicomCommand command)
        {
            // Every Bicom command travels as an octet payload written to CONF_BICOM_COMMAND with
            // parameter 1.
            return RcpHelper.BuildCommand( Bosch_RCP_Commands.CONF_BICOM_COMMAND , Bosch_RCP_PayloadType.P_OCTET , Bosch_RCP_Direction.WRITE, 1 , command );
        }
        private string SendCommand( BicomCommand command )
        {
            string request = BuildBicomRequest(command);
            // Returns the raw response text so that callers can look for "<err>".
            return CameraUrlBuilder.SendRcpRequest(HttpHelper, ConnectionParams, request);
        }
        /// <summary>
        /// Pan, tilt and zoom are sent in that order as three requests, each computed from
        /// positions read just before. zoomFactor defaults to 1.0 for point moves.
        /// </summary>
        private void MoveRelative(double horizontal, double vertical, double zoomFactor = 1.0)
        {
            ushort pan = ReadValue(_panQuery);
            ushort tilt = ReadValue(_zoomMotorCommand);
            ushort zoom = ReadValue(_zoomQuery);
            ushort newPan,newTilt;
            PtzGeometry.Rotate(pan,tilt,zoom,horizontal,vertical,out newPan,out newTilt);
            _panMoveCommand.SetPosition(newPan);
            SendCommand(_panMoveCommand);
            // Tilt also takes the pan-tilt value and the tilt limit cached by InitializeDevices.
            _tiltMoveCommand.SetPosition(newTilt,_panTiltValue, _tiltLimit);
            SendCommand(_tiltMoveCommand);
            _zoomMoveCommand.SetZoom(zoom,zoomFactor);
            SendCommand(_zoomMoveCommand);
        }
        private ushort ReadValue(BicomCommand command)
        {
            string response = SendCommand(command);
            // An error reply yields 0 instead of throwing, and callers cannot tell this apart from
            // a real zero value.
            if(response.Contains("<err>"))
            {
                return 0;
            }
            string result = RcpHelper.GetResultString( RcpHelper.ParseResponse(response) );

            // The result is a list of space-separated hex bytes, and bytes 6 and 7 form a
            // big-endian value: "01" and "2C" give 0x012C, which is 300. A result with fewer than
            // eight bytes throws IndexOutOfRangeException.
            string[] parts = result.Split( new char[] { ' ' } , StringSplitOptions.RemoveEmptyEntries );
            byte high = byte.Parse(parts[6],NumberStyles.HexNumber);
            byte low = byte.Parse(parts[7],NumberStyles.HexNumber);
            return (ushort)((high<<8)|low);
        }
    }
}
