/*
 * Drives pan, tilt, zoom, focus and preset recall on a camera with HTTP GET requests to its CGI
 * scripts. Each request goes through the base class's CGI executor and carries URL-escaped
 * credentials from the connection parameters. Zoom, focus and Stop send one named action each, and
 * the speed arguments of zoom and focus are not sent. Pan and tilt first send a speed request and
 * then the direction action.
 */
using System;
using System.Collections.Generic;

using Gardalor;
using Gardalor.RealTimeFrameProviding;

using Basic.Device.Ptz.Enums;
using Basic.Utils.String;


/// <summary>
/// Функционал PTZ.
/// </summary>
internal class BewardPtzController : PtzControllerBase
{
    private const string PtzCommandFormat = "/cgi-bin/ptz_cgi?action={0}&user={1}&pwd={2}";
    private const string CommandUp = "Up";
    private const string CommandDown = "Down";
    private const string CommandLeft = "Left";
    private const string CommandRight = "Right";
    private const string CommandZoomOut = "ZoomSub";
    private const string CommandZoomIn = "ZoomAdd";
    private const string CommandFocusNear = "FocusAdd";
    private const string CommandFocusFar = "FocusSub";
    private const string CommandStop = "Stop";

    /// <summary>
    /// Only the four single-axis directions have entries. For any direction without an entry,
    /// MoveContinuous sends no move command, although its speed request has already gone out.
    /// </summary>
    private readonly Dictionary<PtzMoveDirection, string> directionCommands = new Dictionary<PtzMoveDirection, string>()
    {
        {PtzMoveDirection.Up, CommandUp},
        {PtzMoveDirection.Down, CommandDown},
        {PtzMoveDirection.Left, CommandLeft},
        {PtzMoveDirection.Right, CommandRight}
    };

    #region Ctor

    public BewardPtzController(ConnectionParameters conParams) : base(conParams)
    {
    }

    #endregion

    #region PtzCore

    public override void Reinitialization()
    {
        // These are the capabilities advertised to callers: continuous and manual focus,
        // continuous zoom, and continuous movement in every pan-tilt direction.
        this.Capabilities.ContiniousFocusSupports = this.Capabilities.ManualFocusSupports = true;
        this.Capabilities.ZoomSupports = this.Capabilities.ContiniousZoomSupports = true;
        this.Capabilities.SupportedContiniousMoveDirections = Gardalor.IpDevices.PTZ.PanTiltDirection.All;
    }

    protected override void FocusNearContinuous(int speed)
    {
        SendPtzCommand(CommandFocusNear);
    }

    protected override void FocusFarContinuous(int speed)
    {
        SendPtzCommand(CommandFocusFar);
    }

    protected override void MoveContinuous(int horizontalSpeed, int verticalSpeed)
    {
        PtzMoveDirection direction = PtzCommandHelper.GetMoveDirection(horizontalSpeed, verticalSpeed);

        // Speeds are sent as magnitudes, because the signs have already been used to pick the
        // direction. For example, (-3, 5) sends HSpeed=3 and VSpeed=5 before the direction action.
        this.SetSpeed(Math.Abs(horizontalSpeed), Math.Abs(verticalSpeed));

        string command;
        if (this.directionCommands.TryGetValue(direction, out command))
        {
            this.SendPtzCommand(command);
        }
    }

    protected override void ZoomInContinuous(int speed)
    {
        SendPtzCommand(CommandZoomIn);
    }

    protected override void ZoomOutContinuous(int speed)
    {
        SendPtzCommand(CommandZoomOut);
    }

    public override void Stop()
    {
        SendPtzCommand(CommandStop);
    }

    /// <summary>
    /// Получить список имен пресетов.
    /// </summary>
    /// <returns>Список имен.</returns>
    public override string[] GetPresetsNames()
    {
        // Fills PresetNames with a fixed 20 entries through the base helper before returning it.
        // The count is not read from the device.
        this.InitPresetNames(20);
        return this.PresetNames;
    }

    /// <summary>
    /// Установить пресет.
    /// </summary>
    /// <param name="presetIndex"></param>
    public override void SetPresetPosition(int presetIndex)
    {
        // Callers pass a zero-based index, while PresetNum in the request is one-based, so index 0
        // recalls preset 1.
        string physPresetNum = String.Format("/cgi-bin/domecontrol_cgi?action=PresetCall&user={0}&pwd={1}&PresetNum={2}", Uri.EscapeDataString(ConParams.Login ?? String.Empty),
            Uri.EscapeDataString(ConParams.Password ?? String.Empty), presetIndex + 1);
        HttpRequestExecutor.ExecuteGetRequest(this.CgiExecutor, ConParams, physPresetNum);
    }

    private void SetSpeed(int horizontalSpeed, int verticalSpeed)
    {
        string request = String.Format("/cgi-bin/ptzsetting_cgi?action=set&user={0}&pwd={1}&HSpeed={2}&VSpeed={3}", Uri.EscapeDataString(ConParams.Login ?? String.Empty),
            Uri.EscapeDataString(ConParams.Password ?? String.Empty), horizontalSpeed, verticalSpeed);
        HttpRequestExecutor.ExecuteGetRequest(this.CgiExecutor, ConParams, request);
    }

    /// <summary>
    /// MoveContinuous, the zoom and focus overrides and Stop all use this. It puts the action name
    /// and the escaped credentials into PtzCommandFormat.
    /// </summary>
    private void SendPtzCommand(string command)
    {
        string request = String.Format(PtzCommandFormat, command, Uri.EscapeDataString(ConParams.Login ?? String.Empty),
            Uri.EscapeDataString(ConParams.Password ?? String.Empty));
        HttpRequestExecutor.ExecuteGetRequest(this.CgiExecutor, ConParams, request);
    }

    #endregion
}
