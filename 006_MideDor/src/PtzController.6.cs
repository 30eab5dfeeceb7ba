/// <summary>
/// Sends PTZ commands by filling the inherited commandBuffer and writing all of it to
/// commandStream. A move writes a speed packet, then a direction packet, and records no current
/// action so that Stop sends the move-stop packet. Presets and the home position reuse the same
/// buffer, with the value at byte 12 or 13.
/// </summary>
internal class PtzController : PtzControllerBase {
    private const int MinSpeed = 1;
    private const int MaxSpeed = 16;
    private const byte ExtraIndex = 13;
    public PtzController(System.Func<System.IO.Stream> getDataStream, Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : base(getDataStream, conParams) {
        // The cast of 255 sets all eight low bits of the direction flags.
        PtzCapabilities.SupportedContiniousMoveDirections = (Gardalor.IpDevices.PTZ.PanTiltDirection)255;
        PtzCapabilities.HomePositionSupports = true;
    }
    public override void ContiniousMove(int panSpeed, int tilSpeed) {
        // Speed is the larger of the two absolute speeds, passed to LimitToRange with bounds 1 and
        // 16. For example, pan -20 and tilt 5 give 20 before the limit is applied.
        var panTilLedGain = LimitToRange(System.Math.Max(System.Math.Abs(panSpeed), System.Math.Abs(tilSpeed)), MinSpeed, MaxSpeed, false);
        WriteCommand(MideDor.DevCon.IDIS.Models.MoveType.SetSpeed, 12, panTilLedGain);
        // Reset so that a later Stop sends the move-stop packet and not a zoom or focus stop.
        currentAction = Basic.Device.Ptz.PtzAction.None;
        switch (DirectionResolver.DefineDirection(panSpeed, tilSpeed)) {
        case Basic.Device.Ptz.PtzMoveDirection.Up:
            WriteCommand(MideDor.DevCon.IDIS.Models.MoveType.Up, MideDor.DevCon.IDIS.Models.ActionType.Move);
            break;
        case Basic.Device.Ptz.PtzMoveDirection.Right | Basic.Device.Ptz.PtzMoveDirection.Up:
            WriteCommand(MideDor.DevCon.IDIS.Models.MoveType.UpRight, MideDor.DevCon.IDIS.Models.ActionType.Move);
            break;
        case Basic.Device.Ptz.PtzMoveDirection.Right:
            WriteCommand(MideDor.DevCon.IDIS.Models.MoveType.Right, MideDor.DevCon.IDIS.Models.ActionType.Move);
            break;
        case Basic.Device.Ptz.PtzMoveDirection.Right | Basic.Device.Ptz.PtzMoveDirection.Down:
            WriteCommand(MideDor.DevCon.IDIS.Models.MoveType.DownRight, MideDor.DevCon.IDIS.Models.ActionType.Move);
            break;
        case Basic.Device.Ptz.PtzMoveDirection.Down:
            WriteCommand(MideDor.DevCon.IDIS.Models.MoveType.Down, MideDor.DevCon.IDIS.Models.ActionType.Move);
            break;
        case Basic.Device.Ptz.PtzMoveDirection.Left | Basic.Device.Ptz.PtzMoveDirection.Down:
            WriteCommand(MideDor.DevCon.IDIS.Models.MoveType.DownLeft, MideDor.DevCon.IDIS.Models.ActionType.Move);
            break;
        case Basic.Device.Ptz.PtzMoveDirection.Left:
            WriteCommand(MideDor.DevCon.IDIS.Models.MoveType.Left, MideDor.DevCon.IDIS.Models.ActionType.Move);
            break;
        case Basic.Device.Ptz.PtzMoveDirection.Up | Basic.Device.Ptz.PtzMoveDirection.Left:
            WriteCommand(MideDor.DevCon.IDIS.Models.MoveType.UpLeft, MideDor.DevCon.IDIS.Models.ActionType.Move);
            break;
        // Any direction not listed, including no movement, sends a move stop.
        default:
            WriteCommand(MideDor.DevCon.IDIS.Models.MoveType.MoveStop, MideDor.DevCon.IDIS.Models.ActionType.Move);
            break;
        }
    }
    public override string[] GetPresetsNames() {
        const int maxPresetCount = 256;
        LoadPresetNames(maxPresetCount);
        return presetNames;
    }
    public override void Stop() {
        // For any action not listed here, Stop sends nothing.
        switch (currentAction) {
        case Basic.Device.Ptz.PtzAction.ZoomIn:
        case Basic.Device.Ptz.PtzAction.ZoomOut:
            WriteCommand(MideDor.DevCon.IDIS.Models.MoveType.ZoomStop, MideDor.DevCon.IDIS.Models.ActionType.Stop);
            break;
        case Basic.Device.Ptz.PtzAction.FocusNear:
        case Basic.Device.Ptz.PtzAction.FocusFar:
            WriteCommand(MideDor.DevCon.IDIS.Models.MoveType.FocusStop, MideDor.DevCon.IDIS.Models.ActionType.Stop);
            break;
        case Basic.Device.Ptz.PtzAction.None:
            WriteCommand(MideDor.DevCon.IDIS.Models.MoveType.MoveStop, MideDor.DevCon.IDIS.Models.ActionType.Stop);
            break;
        }
    }
    public override void SetHomePosition() {
        WriteCommand(MideDor.DevCon.IDIS.Models.MoveType.SetPreset, ExtraIndex, 1);
    }
    /// <summary>
    /// WriteCommand casts the index to a byte, so preset 300 is sent as 44.
    /// </summary>
    public override void SetPresetPosition(int presetIndex) {
        WriteCommand(MideDor.DevCon.IDIS.Models.MoveType.SetPreset, 12, presetIndex);
    }
    /// <summary>
    /// Byte 10 holds the move type, and index picks byte 12 or 13 for the value; the value is cut
    /// to its low byte.
    /// </summary>
    private void WriteCommand(MideDor.DevCon.IDIS.Models.MoveType moveType, int index, int value) {
        // All commands share one buffer, so bytes 12 and 13 are zeroed first. Without this, the 1
        // that SetHomePosition puts in byte 13 would stay in the next speed or preset packet.
        ClearCommand();
        commandBuffer[10] = (byte)moveType;
        commandBuffer[index] = (byte)value;
        commandStream.Write(commandBuffer, 0, commandBuffer.Length);
    }
    private void ClearCommand() {
        commandBuffer[ExtraIndex] = 0;
        commandBuffer[12] = 0;
    }
}
