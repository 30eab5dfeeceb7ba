/*
 * Builds a focus command whose payload is a zero byte followed by a focus-state byte that SetFocus
 * updates and ResetFocus clears. Each SetFocus call passes the current state to the helper, so the
 * byte depends on earlier calls until ResetFocus sets it back to zero.
 */
using System;
using Basic.Device.Ptz.Enums;

 
 internal class FocusCommand : BoschCommand
    {
        private Byte _focusState;

        protected override UInt16 Length
        {
            get { return 0x04; }
        }

        protected override UInt16 Command
        {
            get { return 0x1f0; }
        }

        protected override Byte Subcode
        {
            get { return 0x82; }
        }

        public override String ToHexString()
        {
            var b = base.ToHexString();
            // The payload is a fixed 00 byte followed by the state byte, each as two hex digits.
            b += String.Format("{0:x2}{1:x2}", (Byte)0, _focusState);
            return b;
        }

        public void SetFocus(PtzAction action)
        {
            switch (action)
            {
                case PtzAction.FocusStartNear:
                    _focusState = (Byte)BitFieldHelper._Hv6jFbUYnIFwOJN2d2T86o9y36h(_focusState, 1);
                    break;
                case PtzAction.FocusStartFar:
                    _focusState = (Byte)BitFieldHelper._Hv6jFbUYnIFwOJN2d2T86o9y36h(_focusState, 0);
                    break;
                // Only the near and far start actions are handled; any other action throws instead
                // of leaving the state unchanged.
                default:
                    throw new NotSupportedException(string.Format("Bosch: Unknown Focus team: {0}", action));
            }
        }

        public void ResetFocus()
        {
            _focusState = 0x00;
        }
    }
