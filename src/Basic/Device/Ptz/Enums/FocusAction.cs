/*
 * Declares lens and PTZ command enums: focus, iris and zoom actions, the full list of PTZ actions,
 * and move directions as flags.
 */
using System;



namespace Basic.Device.Ptz.Enums
{
  public enum FocusAction
  {
    Near = 0,
    Far,
    Stop,
    Auto,
  }

  public enum IrisAction
  {
    Open = 0,
    Close,
  }

  public enum PtzAction
  {
    Move = 0,
    MoveLeft,
    MoveRight,
    MoveUp,
    MoveDown,
    MoveLeftUp,
    MoveLeftDown,
    MoveRightUp,
    MoveRightDown,
    ZoomIn,
    ZoomOut,
    FocusFar,
    FocusNear,
    StopAllCommands,
    AutoFocus,
    CallPreset,
    MoveTo,
    AreaZoom,
    StopMove,
    StopZoom,
    StopFocus,
    // No action under way (IpCamPtzController's state before any command and after Stop).
    No,
  }

  /// <summary>
  /// Left | Up gives 5, and with no zero member default(PtzMoveDirection) is an unnamed value.
  /// </summary>
  [System.FlagsAttribute]
  public enum PtzMoveDirection
  {
    Left = 1,
    Right = 2,
    Up = 4,
    Down = 8
  }

  public enum ZoomAction
  {
    Tele = 0,
    Wide,
    Stop
  }
}
