/*
 * Wraps one car direction as an item in a check-box combo: the base item gets its text from
 * CarUtils.GetDirectionStr, and the item starts unselected.
 */
using GUISDK;
using FaceVACSPlugin.GUI;
using PlateRecognition.Client.Common;

namespace PlateRecognition.Client.Report
{
    internal class CarDirectionComboWithCheckBoxesVm : ComboWithCheckBoxesItem
    {
        public int Direction;
        public CarDirectionComboWithCheckBoxesVm(int direction) : base(CarUtils.GetDirectionStr(direction))
        {
            Direction = direction;
            IsSelected = false;
        }
    }
}
