/*
 * A combo box check item for one face group that remembers the checked state it was created or
 * last saved with, so callers can tell which groups the user toggled.
 */
using System.Collections.Generic;
using System.Windows.Media;
using FaceRecognition.Client.Common;
using FaceRecognition.Common;
using GUISDK;
using FaceVACSPlugin.GUI;

namespace FaceRecognition.Client.FaceDatabase
{
    /// <summary>
    /// Непонятно почему, но нельзя здесь наследоваться не от ComboWithCheckBoxesItem.
    /// Иначе список не будет отображать элементы
    /// </summary>
    internal class FaceGroupComboWithCheckBoxesVm : ComboWithCheckBoxesItem
    {
        private bool _initialCheckedState;

        public FaceGroupComboWithCheckBoxesVm(FaceGroup group, bool isSelected, Color color) : base(group.Name)
        {
            Group = new FaceDatabaseGroupVm(group);
            IsSelected = isSelected;
            _initialCheckedState = isSelected;
            var colors = new List<Color> {color};
            Color = BrushColorIntConverterHelper.GetBrushFromColor(colors);
        }

        public FaceDatabaseGroupVm Group;

        public bool IsInitialCheckedStateChanged()
        {
            // For example, an item created checked and then unchecked by the user gives true, and
            // checking it again gives false.
            return IsSelected != _initialCheckedState;
        }

        public void UpdateSelectedStateWithSaving(bool isSelected)
        {
            IsSelected = isSelected;
            // Resets the baseline so that the new state no longer counts as a change.
            _initialCheckedState = isSelected;
        }
    }
}
