/*
 * Turns gamepad buttons and one joystick axis into channel ids, sends each id as a one-element
 * SensorStateCallback payload through ChannelEvent, and raises ButtonPressed or ButtonReleased.
 * Which path runs depends on ListItemIdx % 1000: remainder 0 takes the button path, remainder 1
 * takes the axis path, and any other remainder is ignored. WriteOut sends nothing until a nonzero
 * CodeConrtoller has been seen once. Axis handling keeps the previous value in prevJoyValueX, so
 * it reacts only to changes.
 */
using SlimDX.DirectInput;
using System;
using System.Windows.Threading;

namespace InputControllers.Melnonex
{
    public class GamePad: IOHubClient
    {
        public delegate void Channel(int axis, int value);

        public delegate void Button(int buttonId);

        public event Buzuna.SensorStateCallback ChannelEvent;

        public event Button ButtonPressed;

        public event Button ButtonReleased;


        /// <summary>
        /// Latches the last nonzero CodeConrtoller, so resetting CodeConrtoller to 0 later does not
        /// stop WriteOut.
        /// </summary>
        private int _codeTerminal = 0;
      
        public GamePad()
        {
        }

        public void WriteOut(int channelId)
        {
           
            if (CodeConrtoller != 0)
            {
                _codeTerminal = CodeConrtoller;
            }

            if (_codeTerminal != 0)
            {
                Buzuna.SensorStateCallback pad_state = new Buzuna.SensorStateCallback();
                pad_state._CodeMessage = CodeVoice;
                pad_state._ControllID = 0;
                pad_state._Payload = new int[1];
                pad_state._Payload[0] = channelId;
                pad_state._PayloadLenth = 1;

                if (ChannelEvent != null)
                {
                    ChannelEvent(pad_state);
                }
            }
        }

        private int prevJoyValueX = 0;

        
        void ExecuteAxis(int axis, int value)
        {
            var joystickIdx = ListItemIdx % 1000;

            if (joystickIdx == 1)
            {
                int joyValueX = value;
                // Each edge maps to two ids: rising to 1 gives 0 and 2, falling from positive to 0
                // gives 1 and 3, dropping to -1 gives 0 and 3, and rising from negative to 0 gives
                // 1 and 2. A repeated value matches no branch.
                if (joyValueX == 1 && prevJoyValueX < 1)
                {
                    WriteOut(0);
                    WriteOut(2);
                    // WriteOut runs at once, but the button events are queued on the calling
                    // thread's dispatcher and fire only when that thread processes its queue.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        if (ButtonPressed != null)
                            ButtonPressed(0);

                        if (ButtonPressed != null)
                            ButtonPressed(2);
                    }));
                }
                else if (joyValueX == 0 && prevJoyValueX > 0)
                {
                    WriteOut(1);
                    WriteOut(3);
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        if (ButtonReleased != null)
                            ButtonReleased(1);
                        if (ButtonReleased != null)
                            ButtonReleased(3);
                    }));
                }
                else if (joyValueX == -1 && prevJoyValueX > -1)
                {
                    WriteOut(0);
                    WriteOut(3);
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        if (ButtonPressed != null)
                            ButtonPressed(0);
                        if (ButtonPressed != null)
                            ButtonPressed(3);
                    }));
                }
                else if (joyValueX == 0 && prevJoyValueX < 0)
                {
                    WriteOut(1);
                    WriteOut(2);
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        if (ButtonReleased != null)
                            ButtonReleased(1);
                        if (ButtonReleased != null)
                            ButtonReleased(2);
                    }));
                }
                // Updated on every call on this path, including unchanged values, so the next call
                // compares against it.
                prevJoyValueX = joyValueX;
            }
        }

        void ExecuteButton(int buttonId, bool pressed)
        {
            var joystickIdx = ListItemIdx % 1000;

            if (joystickIdx == 0) // if gamepad
            {
                if (pressed)
                {
                    WriteOut(buttonId);
                    if (ButtonPressed != null)
                        ButtonPressed(buttonId);
                }
                else
                {
                    // Release sends the same id as press, so ChannelEvent receivers cannot tell
                    // the two apart from the payload.
                    WriteOut(buttonId);
                    if (ButtonReleased != null)
                        ButtonReleased(buttonId);
                }
            }
            
        }

        /// <summary>
        /// Copied into _CodeMessage of each packet that WriteOut raises.
        /// </summary>
        private int CodeVoice;
    }
}
