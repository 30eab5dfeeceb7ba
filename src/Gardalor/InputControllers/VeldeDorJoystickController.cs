/*
 * Adds a named joystick type on top of the base joystick controller and supplies its default
 * bindings: each signed direction of the X, Y and Z axes maps to a move or zoom action, and
 * buttons 0 to 10 map to preset and archive actions. The constructor passes the device details to
 * the base class and then sets the display name. The default bindings are built on demand, and a
 * shared regular expression is exposed for matching preset labels.
 */
using Gardalor.InputControllers.Actions;
using SlimDX.DirectInput;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Gardalor.InputControllers
{
    /// <summary>
    /// Only the display name, the default bindings and the label pattern differ from the base
    /// joystick controller here.
    /// </summary>
    public class VeldeDorJoystickController : JoystickInputController
    {
        /// <summary>
        /// Name is assigned after the base constructor has run, so this value replaces any name the
        /// base set.
        /// </summary>
        public VeldeDorJoystickController(DirectInput directInput, Guid instanceGuid, string productName) : base(directInput, instanceGuid, productName)
        {
            // The suffix is appended to whatever product name is passed. A null name gives just "
            // [VeldeDor]".
            Name = productName + " [VeldeDor]";
        }

        /// <summary>
        /// A new list and new action objects are built on every call, so a caller can edit the
        /// result without changing later defaults. Each axis has one entry per sign, and each sign
        /// maps to the opposite action of the other.
        /// </summary>
        public override List<KeyValuePair<HotInputCombination, ActionTypeBase>> GetDefaultConfiguration()
        {
            // X, +  : Left
            // X, -  : Right
            // Y, +  : Up
            // Y, -  : Down
            // Z, +  : Zoom out
            // Z, -  : Zoom in
            // B0 -> B9 : Presets 1-10
            // B10 : Archive start/stop
            return new List<KeyValuePair<HotInputCombination, ActionTypeBase>>()
            {
                new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.X, AxisValueSign.Positive), new MoveLeftActionType()),
                new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.X, AxisValueSign.Negative), new MoveRightActionType()),
                new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.Y, AxisValueSign.Positive), new MoveUpActionType()),
                new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.Y, AxisValueSign.Negative), new MoveDownActionType()),
                new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.Z, AxisValueSign.Positive), new ZoomOutActionType()),
                new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.Z, AxisValueSign.Negative), new ZoomInActionType()),
                new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(0), new PresetActionType(1)),
                new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(1), new PresetActionType(2)),
                new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(2), new PresetActionType(3)),
                new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(3), new PresetActionType(4)),
                new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(4), new PresetActionType(5)),
                new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(5), new PresetActionType(6)),
                new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(6), new PresetActionType(7)),
                new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(7), new PresetActionType(8)),
                new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(8), new PresetActionType(9)),
                new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(9), new PresetActionType(10)),
                new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(10), new ArchiveStartStopActionType()),
            };
        }

        /// <summary>
        /// This matches "ds", then any one optional character, then one or more digits, then "k",
        /// ignoring case. For example, "DS-12K" and "ds40k" both match. The pattern is unanchored,
        /// so it also finds such a run inside a longer label.
        /// </summary>
        public static Regex PresetLabelPattern = new Regex("ds.?\\d+k", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
    }
}
