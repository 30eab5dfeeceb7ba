/*
 * Drives a camera's pan, tilt, zoom and focus through HTTP GET requests to /cgi-bin/ptz.cgi. Each
 * start method passes its speed through the inherited helper with bounds 1 and 8, picks a code
 * from _actionCodes, sends a start request and records that code. The matching stop method then
 * sends a stop request with the recorded code. MoveTo and ShowRect turn frame pixel positions into
 * a camera coordinate space centred on the frame, and ShowRect also derives a zoom level from the
 * size of the rectangle. Every request goes through SendPtzCommand, which builds the query from
 * the code, a zero-based channel and three numeric arguments.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz.Enums;

public class CgiPtzControl : PtzControllerBase
{
    private const int MinSpeed = 1;
    private const int MaxSpeed = 8;
    /// <summary>
    /// Code of the last started pan/tilt move. StopMove sends it back so the camera stops that same
    /// movement. It is null until a move has started.
    /// </summary>
    private string _moveCode;
    private string _zoomCode;
    private string _focusCode;

    /// <summary>
    /// Static, so every CgiPtzControl instance in the process sends its requests through this one
    /// client.
    /// </summary>
    private static readonly CameraWebClient
        _webClient = new CameraWebClient();

    /// <summary>
    /// Maps each PTZ action to the code placed in the request. MoveTo and ShowRect share the
    /// Position code and differ only in their arguments. SetPreset sends GotoPreset. Looking up an
    /// action that is not listed throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<PtzAction, string>
        _actionCodes = new Dictionary<PtzAction, string>
                       {
                           { PtzAction.Left, "Left" },
                           { PtzAction.Right, "Right" },
                           { PtzAction.Up, "Up" },
                           { PtzAction.Down, "Down" },
                           { PtzAction.LeftUp, "LeftUp" },
                           { PtzAction.LeftDown, "LeftDown" },
                           { PtzAction.RightUp, "RightUp" },
                           { PtzAction.RightDown, "RightDown" },
                           { PtzAction.ZoomTele, "ZoomTele" },
                           { PtzAction.ZoomWide, "ZoomWide" },
                           { PtzAction.FocusFar, "FocusFar" },
                           { PtzAction.FocusNear, "FocusNear" },
                           { PtzAction.MoveTo, "Position" },
                           { PtzAction.ShowRect, "Position" },
                           { PtzAction.SetPreset, "GotoPreset" },
                       };

    public CgiPtzControl( ConnectionParameters conParams )
        : base( conParams )
    {
    }

    public override void ConfigureCapabilities()
    {
        // Advertises all eight continuous directions, plus continuous zoom and focus, absolute
        // positioning and area zoom.
        _y4wtVjAbGKandJwJXmQ21lsng2R.SupportedContiniousMoveDirections = PanTiltDirection.Left
                                                                          | PanTiltDirection.Right
                                                                          | PanTiltDirection.Up
                                                                          | PanTiltDirection.Down
                                                                          | PanTiltDirection.LeftDown
                                                                          | PanTiltDirection.LeftUp
                                                                          | PanTiltDirection.RightDown
                                                                          |
                                                                          PanTiltDirection.
                                                                              RightUp;
        _y4wtVjAbGKandJwJXmQ21lsng2R.ZoomSupports = true;
        _y4wtVjAbGKandJwJXmQ21lsng2R.ContiniousZoomSupports = true;
        _y4wtVjAbGKandJwJXmQ21lsng2R.ContiniousFocusSupports = true;
        _y4wtVjAbGKandJwJXmQ21lsng2R.ManualFocusSupports = true;
        _y4wtVjAbGKandJwJXmQ21lsng2R.MoveToSupports = true;
        _y4wtVjAbGKandJwJXmQ21lsng2R.AreaZoomSupports = true;

        _OfX6eknZQ3oEGNJJPycr6tiKhRg( 20 );
    }

    public override string[] GetPresetsNames()
    {
        return _LRpiP6ntxwpvewnCkCe8EbADBhQ;
    }

    public override void SetPresetPosition( int presetIndex )
    {
        // Preset indices are zero-based here but one-based in the request: index 0 sends arg1 = 1.
        string code = _actionCodes[ PtzAction.SetPreset ];

        SendPtzCommand( code,
                        true, presetIndex + 1 );
    }

    protected override void StartDirectionalMove( int panSpeed, int tiltSpeed )
    {
        // Pan and tilt pass through the same helper with bounds 1 and 8. The sign of each result
        // picks the direction, and its absolute value becomes the speed argument.
        int pan = _Tbm1uemXEuJK4kt6U8r1IiteCMd( panSpeed, 1, 8, true );
        int tilt = _Tbm1uemXEuJK4kt6U8r1IiteCMd( tiltSpeed, 1, 8, true );

        _moveCode = GetDirectionCode( pan, tilt );

        int panAbs = Math.Abs( pan );
        int tiltAbs = Math.Abs( tilt );
        // arg1 carries the pan speed and arg2 the tilt speed. For example, a result of pan -3 and
        // tilt 0 sends code Left with arg1 = 3 and arg2 = 0.
        SendPtzCommand( _moveCode, true, panAbs,
                        tiltAbs );
    }

    protected override void StartZoomTele( int speed )
    {
        int normalizedSpeed = _Tbm1uemXEuJK4kt6U8r1IiteCMd( speed, 1, 8, false );
        string code = _actionCodes[ PtzAction.ZoomTele ];

        SendPtzCommand( code, true, normalizedSpeed );
        // Recorded only after the request returns. If SendPtzCommand throws, StopZoom still uses
        // the previous code.
        _zoomCode = code;
    }

    protected override void StartZoomWide( int speed )
    {
        int normalizedSpeed = _Tbm1uemXEuJK4kt6U8r1IiteCMd( speed, 1, 8, false );
        string code = _actionCodes[ PtzAction.ZoomWide ];

        SendPtzCommand( code, true, normalizedSpeed );
        _zoomCode = code;
    }

    protected override void StartFocusFar( int speed )
    {
        int normalizedSpeed = _Tbm1uemXEuJK4kt6U8r1IiteCMd( speed, 1, 8, false );
        string code = _actionCodes[ PtzAction.FocusFar ];

        SendPtzCommand( code, true, normalizedSpeed );
        // As with zoom, the code is stored only after a successful send, so StopFocus stops the
        // last focus that actually started.
        _focusCode = code;
    }

    protected override void StartFocusNear( int speed )
    {
        int normalizedSpeed = _Tbm1uemXEuJK4kt6U8r1IiteCMd( speed, 1, 8, false );
        string code = _actionCodes[ PtzAction.FocusNear ];

        SendPtzCommand( code, true, normalizedSpeed );
        _focusCode = code;
    }

    public override void MoveTo( Point point, Size frameSize )
    {
        string code = _actionCodes[ PtzAction.MoveTo ];
        // Only the position is sent and arg3 stays 0. ShowRect sends the same code with a zoom in
        // arg3.
        Point position = ToCameraCoordinates( point.X, point.Y, frameSize );

        SendPtzCommand( code, true, position.X, position.Y );
    }

    public override void ShowRect( Rectangle rect, Size frameSize )
    {
        string code = _actionCodes[ PtzAction.ShowRect ];
        // Integer division: a rectangle at (100, 100) sized 200 by 101 has its centre at (200,
        // 150).
        int centerX = rect.X + ( int )( rect.Width / 2 );
        int centerY = rect.Y + ( int )( rect.Height / 2 );
        Point position = ToCameraCoordinates( centerX, centerY, frameSize );
        int zoom = CalculateZoom( rect, frameSize );

        SendPtzCommand( code, true, position.X, position.Y, zoom );
    }

    protected override void StopMove()
    {
        // Stop requests send the recorded code with all three arguments set to 0.
        SendPtzCommand( _moveCode,
                        false );
    }

    protected override void StopZoom()
    {
        SendPtzCommand( _zoomCode,
                        false );
    }

    protected override void StopFocus()
    {
        SendPtzCommand( _focusCode,
                        false );
    }

    /// <summary>
    /// Takes the smaller of the frame-to-rectangle ratios so that the whole rectangle fits, then
    /// squares it. A 1920x1080 frame with a 480x360 rectangle gives ratios 4 and 3, so the zoom is
    /// 3² = 9.
    /// </summary>
    private static int CalculateZoom( Rectangle rect,
                                      Size frameSize )
    {
        double widthRatio = ( double )frameSize.Width / ( double )rect.Width;
        double heightRatio = ( double )frameSize.Height / ( double )rect.Height;
        double ratio = Math.Min( widthRatio, heightRatio );
        double zoom = Math.Pow( ratio, 2 );

        return ( int )Math.Round( zoom );
    }

    private static Point ToCameraCoordinates( int x,
                                              int y, Size frameSize )
    {
        // Offsets are measured from the frame centre, so the centre maps to (0, 0) and positions
        // left of or above it are negative.
        double offsetX = x - frameSize.Width / 2d;
        double offsetY = y - frameSize.Height / 2d;
        // The scale keeps its fraction. A width of 1920 gives 16000/1920 = 8.33, so the right edge
        // maps to 960*8.33 = 8000.
        double scaleX = 16000d / frameSize.Width;
        // Y uses the same mapping as X. With a height of 1080, y = 0 gives -540 * 14.81 = -8000,
        // so the top edge maps to -8000.
        double scaleY = 16000d / frameSize.Height;
        // The cast truncates toward zero, so 100.9 becomes 100 and -100.9 becomes -100.
        int cameraX = ( int )( offsetX * scaleX );
        int cameraY = ( int )( offsetY * scaleY );

        return new Point( cameraX, cameraY );
    }

    private static string GetDirectionCode( int pan,
                                            int tilt )
    {
        // Diagonals are tested before the single axes. Positive pan means right and positive tilt
        // means up. The final else covers zero pan with negative tilt and also both values zero,
        // so a zero move sends the Down code.
        PtzAction action;
        if ( pan > 0
             && tilt > 0 )
        {
            action = PtzAction.RightUp;
        }
        else if ( pan > 0
                  && tilt < 0 )
        {
            action = PtzAction.RightDown;
        }
        else if ( pan < 0
                  && tilt > 0 )
        {
            action = PtzAction.LeftUp;
        }
        else if ( pan < 0
                  && tilt < 0 )
        {
            action = PtzAction.LeftDown;
        }
        else if ( pan > 0
                  && tilt == 0 )
        {
            action = PtzAction.Right;
        }
        else if ( pan < 0
                  && tilt == 0 )
        {
            action = PtzAction.Left;
        }
        else if ( pan == 0
                  && tilt > 0 )
        {
            action = PtzAction.Up;
        }
        else
        {
            action = PtzAction.Down;
        }

        string code = _actionCodes[ action ];
        return code;
    }

    private void SendPtzCommand( string code,
                                 bool start, int arg1 = 0,
                                 int arg2 = 0,
                                 int arg3 = 0 )
    {
        // Start and stop share the same code, so a single code string both begins and ends a
        // movement.
        string action = start
                            ? "start"
                            : "stop";

        StringBuilder query = new StringBuilder();
        query.AppendFormat( "/cgi-bin/ptz.cgi?action={0}", action );
        // Channels are one-based in ConParams and zero-based in the request: channel 1 sends
        // channel=0.
        query.AppendFormat( "&channel={0}", ConParams.ChannelNum - 1 );
        query.AppendFormat( "&code={0}", code );
        query.AppendFormat( "&arg1={0}", arg1 );
        query.AppendFormat( "&arg2={0}", arg2 );
        // All three arguments are always sent, as 0 when unused. MoveTo at the frame centre on
        // channel 1 gives
        // /cgi-bin/ptz.cgi?action=start&channel=0&code=Position&arg1=0&arg2=0&arg3=0.
        query.AppendFormat( "&arg3={0}", arg3 );

        // The response text is discarded.
        HttpRequester.ExecuteGetRequest(
                                        _webClient,
                                        ConParams,
                                        query.ToString() );
    }
}
