/*
 * Turns Melnonex PTZ keyboard keys into callbacks: plain key codes, axis-speed maps for X/Y
 * movement, zoom and focus, and codes for finished preset entries. HandleKeyPress sends a key that
 * differs from the last one to IsChangeState, which picks a mode from the enums the key belongs
 * to. When it returns true, ProcessKeyDown runs that mode's handler. Mode, move direction, last
 * key and preset digits persist in fields between calls, so events must arrive in order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Gardalor.InputControllers;
using InputControllers.Melnonex;

internal class MelnonexPtzKeyboardHandler
{
    #region dependencies
    /// <summary>
    /// Receives codes of keys outside ReservedMelnonexKey, and the code built from a finished
    /// preset entry.
    /// </summary>
    private readonly Action<int> _keyAction;
    private readonly Action<int> _preset;
    /// <summary>
    /// Receives axis-to-speed maps; each mode handler sends only the axes it controls, while
    /// _sendKey sends _emptyState with all four at zero.
    /// </summary>
    private readonly Action<Dictionary<InputControllerAxis, double>> _statesAction;
    #endregion

    #region state
    private MelnonexPtzKeyboardState _state;
    /// <summary>
    /// Direction stored when a move key enters Move mode; the next digit handled by OnMove applies
    /// its speed to it.
    /// </summary>
    private MelnonexMoveKey _moveKey;
    /// <summary>
    /// Not updated in None mode; pressing the same key again in another mode skips IsChangeState
    /// entirely.
    /// </summary>
    private Key _prevKey;
    private readonly System.Text.StringBuilder _intBuffer = new System.Text.StringBuilder();
    #endregion

    #region constants
    private const double _hotSpeed = 0.5;
    private const Key _resetKey = Key.D0;
    #endregion

    //-----       constructors       -----

    public MelnonexPtzKeyboardHandler(
        Action<int> onKey, Action<int> onPreset, Action<Dictionary<InputControllerAxis, double>> onStates)
    {
        _keyAction = onKey;
        _preset = onPreset;
        _statesAction = onStates;
    }

    /// <summary>
    /// In None the released key is reported and all axes are zeroed. In Focus and Zoom, D0 matches
    /// no speed key, so a zero speed stops that axis. Move sends nothing. In Preset, Escape is
    /// neither R nor a numpad digit, so the buffer stays.
    /// </summary>
    public void HandleKeyRelease(Key key)
    {
        switch (_state)
        {
            case MelnonexPtzKeyboardState.None:
                _sendKey(key);
                break;
            case MelnonexPtzKeyboardState.Focus:
                OnFocus(Key.D0);
                break;
            case MelnonexPtzKeyboardState.Zoom:
                OnZoom(Key.D0);
                break;
            case MelnonexPtzKeyboardState.Move:
                break;
            case MelnonexPtzKeyboardState.Preset:
                OnPreset(Key.Escape);
                break;
            default:
                break;
        }
    }

    private void _sendKey(Key key)
    {
        _preset((int)key);
        _statesAction(_emptyState);
    }

    public void HandleKeyPress(Key key)
    {
        // change state
        if (_prevKey != key)
        {
            if (IsChangeState(key))
            {
                ProcessKeyDown(key);
            }
        }
        // reset move-key on state change
        // cause multiclick on move-keys
        if (_state == MelnonexPtzKeyboardState.None)
        {
            return;
        }
        _prevKey = key;
    }

    /// <summary>
    ///  true - нажатие нужно обработать в новом состоянии
    /// </summary>
    private bool IsChangeState(Key key)
    {
        // Checks run in a fixed order, so a key in several enums takes the first match. A move key
        // only stores its direction and returns false, so nothing moves until a speed digit
        // follows.
        if (Enum.IsDefined(typeof(MelnonexMoveKey), (int)key))
        {
            _state = MelnonexPtzKeyboardState.Move;
            _moveKey = (MelnonexMoveKey)key;
            return false;
        }

        if (Enum.IsDefined(typeof(MelnonexZoomKey), (int)key))
        {
            _state = MelnonexPtzKeyboardState.Zoom;
            return true;
        }

        if (Enum.IsDefined(typeof(MelnonexFocusKey), (int)key))
        {
            _state = MelnonexPtzKeyboardState.Focus;
            return true;
        }

        if (key == Key.R)
        {
            _state = MelnonexPtzKeyboardState.Preset;
            return true;
        }

        // D0 returns to None but still falls through to the reserved-key check below.
        if (key == Key.D0)
        {
            _state = MelnonexPtzKeyboardState.None;
        }
        // Keys outside ReservedMelnonexKey go straight to the key callback and are not handled in the
        // current mode.
        if (!Enum.IsDefined(typeof(ReservedMelnonexKey), (int) key))
        {
            _keyAction((int)key); 
            return false;
        }
        // Reserved keys that select no mode return true and are handled in the current mode, which
        // is how a reserved digit after a move key reaches OnMove.
        return true;
    }

    private void ProcessKeyDown(Key key)
    {
        switch (_state)
        {
            case MelnonexPtzKeyboardState.Move:
                OnMove(key);
                break;
            case MelnonexPtzKeyboardState.Preset:
                OnPreset(key);
                break;
            case MelnonexPtzKeyboardState.Zoom:
                OnZoom(key);
                break;
            case MelnonexPtzKeyboardState.Focus:
                OnFocus(key);
                break;
            case MelnonexPtzKeyboardState.None:
            default:
                break;
        }
    }

    private void OnMove(Key key)
    {
        if (!(key >= Key.D0 && key <= Key.D8))
        {
            return;
        }

        var res = new Dictionary<InputControllerAxis, double>(2);
        var speed = _getSpeed((int)key);
        // Up and Right give positive values, Down and Left negative, and diagonals set both axes
        // to the same magnitude.
        switch (_moveKey)
        {
            case MelnonexMoveKey.Up:
                res.Add(InputControllerAxis.YAxis, speed);
                break;
            case MelnonexMoveKey.Down:
                res.Add(InputControllerAxis.YAxis, -speed);
                break;
            case MelnonexMoveKey.Left:
                res.Add(InputControllerAxis.XAxis, -speed);
                break;
            case MelnonexMoveKey.Right:
                res.Add(InputControllerAxis.XAxis, speed);
                break;
            case MelnonexMoveKey.LeftDown:
                res.Add(InputControllerAxis.XAxis, -speed);
                res.Add(InputControllerAxis.YAxis, -speed);
                break;
            case MelnonexMoveKey.LeftUp:
                res.Add(InputControllerAxis.XAxis, -speed);
                res.Add(InputControllerAxis.YAxis, speed);
                break;
            case MelnonexMoveKey.RightDown:
                res.Add(InputControllerAxis.XAxis, speed);
                res.Add(InputControllerAxis.YAxis, -speed);
                break;
            case MelnonexMoveKey.RightUp:
                res.Add(InputControllerAxis.XAxis, speed);
                res.Add(InputControllerAxis.YAxis, speed);
                break;
        }
        if (res.Count != 0)
        {
            _statesAction(res);
        }
    }

    private void OnZoom(Key key)
    {
        double speed = 0;
        // Prior gives negative speed, Next positive and any other key zero, which is the stop
        // HandleKeyRelease uses.
        if (key == Key.Prior)
        {
            speed = -_hotSpeed;
        }
        if (key == Key.Next)
        {
            speed = _hotSpeed;
        }
        var res = new Dictionary<InputControllerAxis, double>{
            {InputControllerAxis.ObjectZoom, speed},
        };
        _statesAction(res);
        _prevKey = Key.D0;
    }

    private void OnFocus(Key key)
    {
        double speed = 0;
        if (key == Key.Home)
        {
            speed = -_hotSpeed;
        }
        if (key == Key.End)
        {
            speed = _hotSpeed;
        }
        var res = new Dictionary<InputControllerAxis, double>{
            {InputControllerAxis.ZAxis, speed},
        };
        _statesAction(res);

        _prevKey = Key.D0;
    }

    private void OnPreset(Key key)
    {
        // R ends an entry: the digits are parsed and the number plus 74 goes to the key callback,
        // so buffered digits 1 and 2 send 86. With an empty buffer R does nothing.
        if (key == Key.R)
        {
            var setPreset = _intBuffer.ToString();
            if (string.IsNullOrEmpty(setPreset))
            {
                return;
            }
            int intPreset;
            int.TryParse(setPreset, out intPreset);
            _intBuffer.Clear();
            var send = intPreset + 74;
            _keyAction((int)send);
            return;
        }

        if (key >= Key.NumPad0 && key <= Key.NumPad9)
        {
            int val = (int)key - (int)Key.NumPad0;
            // A NumPad0 on an empty buffer is dropped, so an entry never starts with zero.
            if (string.IsNullOrEmpty(_intBuffer.ToString()))
            {
                if (key == Key.NumPad0)
                {
                    return;
                }
            }
            _intBuffer.Append(val);
        }
    }

    private static readonly Dictionary<InputControllerAxis, double> _emptyState = new Dictionary<InputControllerAxis, double>
    {
        { InputControllerAxis.XAxis, 0 },
        { InputControllerAxis.YAxis, 0 },
        { InputControllerAxis.ObjectZoom, 0 },
        { InputControllerAxis.ZAxis, 0 },
    };

    /// <summary>
    /// D0 to D8 are consecutive in Key, so subtracting D0 gives 0 to 8 and dividing by 8 gives 0 to
    /// 1; for example, D4 gives 4 / 8 = 0.5.
    /// </summary>
    private static double _getSpeed(int val)
    {
        var start = (int)Key.D0;
        return (val - start) / 8.0;
    }
}
