/*
 * Combo box item with a check box standing for one car group. The base gets the group name as its
 * text, and GroupVm wraps the same group. The check state comes from the caller, and the swatch
 * brush is built from the color argument rather than the group's own colour.
 */
using System.Windows.Media;
using GUISDK;
using FaceVACSPlugin.GUI;
using PlateRecognition.Client.Common;
using PlateRecognition.Common;

namespace PlateRecognition.Client.CarDatabase
{
    class CarGroupComboWithCheckBoxesVm : ComboWithCheckBoxesItem
    {
        public CarDatabaseGroupVm GroupVm;

        public CarGroupComboWithCheckBoxesVm(CarGroup group, bool isSelected, Color color)
            : base(group.Name)
        {
            GroupVm = new CarDatabaseGroupVm(group);
            IsSelected = isSelected;
            Color = BrushColorIntConverterHelper.GetBrushFromColor(new System.Collections.Generic.List<Color>() { color });
        }
    }
}
