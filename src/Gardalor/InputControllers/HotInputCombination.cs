namespace Gardalor.InputControllers
{
    /// <summary>An input an action is bound to: an axis in one direction, a button, or two buttons held together.</summary>
    public class HotInputCombination
    {
        public HotInputCombination(InputControllerAxis axis, AxisValueSign sign)
        {
            Axis = axis;
            Sign = sign;
            Buttons = new int[0];
        }

        public HotInputCombination(params int[] buttons)
        {
            Buttons = buttons;
        }

        public InputControllerAxis? Axis { get; }

        public AxisValueSign Sign { get; }

        /// <summary>The buttons held together (the first the modifier when two).</summary>
        public int[] Buttons { get; }
    }
}
